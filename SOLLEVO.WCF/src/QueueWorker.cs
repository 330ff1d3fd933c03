/*
 * Runs queued actions one at a time on a single background thread, each action paired with the
 * item it receives. IsWorking controls both ends: InsertWorkItem ignores new items while it is
 * false, and items already queued are taken off and dropped without running. Dispose ends the
 * consumer loop by completing the queue, after which the thread disposes the queue itself.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLLEVO.WCF
{
    internal class QueueWorker<T> : IDisposable
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string WorkerName { get; set; } = "Default";

        private readonly BlockingCollection<Tuple<T, Action<T>>> _queue;

        private readonly Thread _thread;

        public QueueWorker()
        {
            _queue = new BlockingCollection<Tuple<T, Action<T>>>();
            _thread = new Thread(() =>
            {
                foreach (var item in _queue.GetConsumingEnumerable())
                {
                    if (IsWorking == false)
                    {
                        continue;
                    }
                    // Exceptions from an action are swallowed so one failing item does not end the
                    // thread.
                    try
                    {
                        item.Item2.Invoke(item.Item1);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Reached only once CompleteAdding has let the enumeration finish; after this,
                // Count throws ObjectDisposedException.
                _queue.Dispose();
            })
            {
                IsBackground = true
            };
            _thread.Start();
            IsWorking = true;
        }

        /// <summary>
        /// 是否在工作
        /// </summary>
        public bool IsWorking { get; set; }

        /// <summary>
        /// 插入工作任务
        /// </summary>
        public void InsertWorkItem(T obj, Action<T> action)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (IsWorking == false)
            {
                return;
            }
            _queue.TryAdd(new Tuple<T, Action<T>>(obj, action));
        }

        /// <summary>
        /// 消息列表中消息数量
        /// </summary>
        public int Count => _queue.Count;

        public void Dispose()
        {
            try
            {
                // After this, the TryAdd in InsertWorkItem throws InvalidOperationException unless
                // IsWorking has been turned off.
                _queue?.CompleteAdding();
                //先等待线程自行结束，仍在处理时才终止(Mono在线程正在退出时Abort会崩溃)
                if (_thread?.Join(500) == false)
                {
                    _thread.Abort();
                }
            }
            catch (Exception ex)
            {
                WCFLog.Error($"停止线程失败:{ex}", null);
            }
        }
    }
}
