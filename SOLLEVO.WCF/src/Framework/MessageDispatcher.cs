/*
 * Routes incoming request messages onto worker queues and controls whether those queues run. A
 * message goes through the registered filters in the order they were added. The first filter that
 * returns the name of an existing named queue sends the message there; otherwise it lands on the
 * default queue. AddQueueFilterWithCreateQueue creates named queues and returns the generated
 * name, so later filters can target them. IsWorking switches the default queue and every named
 * queue together, and Dispose releases them all.
 */
using SOLLEVO.WCF.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLLEVO.WCF.Framework
{
    internal class MessageDispatcher : IDisposable
    {
        /// <summary>
        /// Handler passed to the chosen queue with each message. It is read at insert time, so it
        /// must be set before the first PushMessage.
        /// </summary>
        public Action<RequestMessage> ProcessAction { get; set; }
        public bool IsWorking
        {
            get => _worker.IsWorking;
            set
            {
                // Setting the flag reaches every named queue too, so starting or stopping the
                // service covers the queues created by filters.
                _worker.IsWorking = value;
                _queueWorkerList.ForEach(t => t.IsWorking = value);
            }
        }

        private readonly QueueWorker<RequestMessage> _worker;

        private readonly List<Func<RequestMessage, string>> _queueWorkerFilterList;

        private readonly List<QueueWorker<RequestMessage>> _queueWorkerList;

        public MessageDispatcher()
        {
            _worker = new QueueWorker<RequestMessage>
            {
                IsWorking = false,
            };
            _queueWorkerFilterList = new List<Func<RequestMessage, string>>();
            _queueWorkerList = new List<QueueWorker<RequestMessage>>();
        }

        /// <summary>
        /// 往执行队列中插入元素
        /// </summary>
        /// <param name="requestMessage">请求消息</param>
        public void PushMessage(RequestMessage requestMessage)
        {
            if (requestMessage == null)
            {
                throw new ArgumentNullException(nameof(requestMessage));
            }

            QueueWorker<RequestMessage> finalQueueWorker = _worker;
            // Filters are tried in registration order. A filter that returns a name matching no
            // queue, or that throws, is skipped and the next one is tried.
            foreach (var t in _queueWorkerFilterList)
            {
                try
                {
                    string workerName = t(requestMessage);
                    QueueWorker<RequestMessage> queueWorker = _queueWorkerList.Find(tt => tt.WorkerName.Equals(workerName));
                    if (queueWorker != null)
                    {
                        finalQueueWorker = queueWorker;
                        break;
                    }
                }
                catch (Exception tt)
                {
                    WCFLog.Error($"获取执行队列出现异常:{tt}");
                }

            }

            finalQueueWorker.InsertWorkItem(requestMessage, ProcessAction);
            WCFLog.Info("最终将Id为" + requestMessage.Header.Id + "的请求，放到了" + finalQueueWorker.WorkerName + "的执行队列中");
        }

        /// <summary>
        /// server端才有效
        /// 为某业务添加队列过滤，
        /// 增加新的队列
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <param name="filterFunc">过滤器</param>
        /// <exception cref="ArgumentNullException"></exception>
        internal string AddQueueFilterWithCreateQueue(string serviceName, Func<RequestMessage, string> filterFunc)
        {
            if (filterFunc == null)
            {
                throw new ArgumentNullException(nameof(filterFunc));
            }

            // Example: service "Orders" gives a name of "Orders_" followed by 32 hex digits, so
            // the same service name can create several distinct queues.
            string queueName = $"{serviceName}_{Guid.NewGuid():N}";
            // Named queues start working at once, unlike the default queue, which waits for
            // IsWorking to be set.
            _queueWorkerList.Add(new QueueWorker<RequestMessage>
            {
                WorkerName = queueName,
                IsWorking = true
            });
            _queueWorkerFilterList.Add(filterFunc);
            return queueName;
        }

        /// <summary>
        /// server端才有效
        /// 为某业务添加队列过滤，
        /// 不增加新的队列
        /// </summary>
        /// <param name="filterFunc">过滤器</param>
        /// <exception cref="ArgumentNullException"></exception>
        internal void AddQueueFilterWithoutCreateQueue(Func<RequestMessage, string> filterFunc)
        {
            if (filterFunc == null)
            {
                throw new ArgumentNullException(nameof(filterFunc));
            }
            _queueWorkerFilterList.Add(filterFunc);
        }

        /// <summary>
        /// server端才有效
        /// 根据队列名称查找该队列中缓存的请求个数
        /// </summary>
        internal int GetCacheRequestCountOfQueueByName(string serviceName)
        {
            if (_queueWorkerList == null)
            {
                return -1;
            }

            int res;
            try
            {
                // Takes the first named queue whose name contains the given text, so either the
                // full returned name or the service prefix finds it. When nothing matches, First
                // throws and -2 is returned.
                res = _queueWorkerList.First(t => t.WorkerName.Contains(serviceName)).Count;
            }
            catch (Exception)
            {
                res = -2;
            }
            return res;
        }

        public void Dispose()
        {
            _worker?.Dispose();
            _queueWorkerList.ForEach(t => t?.Dispose());
        }
    }
}
