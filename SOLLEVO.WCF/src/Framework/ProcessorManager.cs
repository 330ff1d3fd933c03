/*
 * Keeps the registered processors of each ProcessorType in registration order, one queue per type.
 * Registering an instance that is already present removes it first, so it ends up listed once, at
 * the back.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace SOLLEVO.WCF.Framework
{
    internal class ProcessorManager
    {
        private ConcurrentDictionary<ProcessorType, ConcurrentQueue<Processor>> ProcessorDict { get; }

        public ProcessorManager()
        {
            ProcessorDict = new ConcurrentDictionary<ProcessorType, ConcurrentQueue<Processor>>();
        }

        public void RegisterProcessor(ProcessorType processorType, Processor processor)
        {
            if (processor == null)
            {
              throw new ArgumentNullException(nameof(processor));
            }

            RemoveProcessor(processorType, processor);

            if (!ProcessorDict.ContainsKey(processorType))
            {
                ProcessorDict[processorType] = new ConcurrentQueue<Processor>();
            }
            ProcessorDict[processorType].Enqueue(processor);
        }

        public Processor RemoveProcessor(ProcessorType processorType, Processor processor)
        {
            if (processor == null)
            {
                throw new ArgumentNullException(nameof(processor));
            }

            // Removal builds a new queue without the instance and swaps it into the dictionary. A
            // queue obtained earlier from GetProcessors still holds the old contents.
            if (ProcessorDict.ContainsKey(processorType) && ProcessorDict[processorType] != null && ProcessorDict[processorType].Contains(processor))
            {
                ProcessorDict[processorType] = new ConcurrentQueue<Processor>(ProcessorDict[processorType].Where(p => p != processor));
                // Returns the removed processor, or null when it was not registered for that type.
                return processor;
            }
            return null;
        }

        public ConcurrentQueue<Processor> GetProcessors(ProcessorType processorType)
        {
            // A missing type gets an empty queue, so callers can enumerate the result without a
            // null check.
            if (!ProcessorDict.ContainsKey(processorType))
            {
                ProcessorDict[processorType] = new ConcurrentQueue<Processor>();
            }

            return ProcessorDict[processorType];
        }
    }
}
