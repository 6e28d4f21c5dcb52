/*
 * Keeps one process-wide registry of task objects keyed by their Guid. A reader-writer lock lets
 * lookups run in parallel while inserts and removals run alone. Get builds a new list under the
 * read lock, so callers iterate that list and not the shared dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace sydeTix.EventDispatchAndSink
{
    public class MobilityEngineTaskManager
    {
        /// <summary>
        /// The sole instance, created when the type is initialised; because the constructor is
        /// protected, other code reaches it through Instance.
        /// </summary>
        static readonly MobilityEngineTaskManager _instance = new MobilityEngineTaskManager();
        Dictionary<Guid, MobilityEngineTask> _tasksList = new Dictionary<Guid, MobilityEngineTask>();
        ReaderWriterLockSlim _tasksLock = new ReaderWriterLockSlim();


        public static MobilityEngineTaskManager Instance
        {
            get { return _instance; }
        }

        protected MobilityEngineTaskManager() { }

        internal void Insert(MobilityEngineTask task)
        {
            try
            {
                _tasksLock.EnterWriteLock();

                // A second task with an already registered Id is ignored, so the first object
                // stays; without this check Dictionary.Add would throw on the duplicate.
                if (!_tasksList.ContainsKey(task.Id))
                {
                    _tasksList.Add(task.Id, task);
                }
            }
            finally
            {
                _tasksLock.ExitWriteLock();
            }
        }

        internal void Remove(Guid id)
        {
            try
            {
                _tasksLock.EnterWriteLock();

                // An id that is not registered is a no-op, since Dictionary.Remove returns false
                // instead of throwing.
                _tasksList.Remove(id);
            }
            finally
            {
                _tasksLock.ExitWriteLock();
            }
        }

        internal void Remove(MobilityEngineTask task)
        {
            Remove(task.Id);
        }

        public List<TaskType> Get<TaskType>(bool includeChildren) where TaskType : MobilityEngineTask
        {
            List<TaskType> tasks = new List<TaskType>();

            try
            {
                _tasksLock.EnterReadLock();

                foreach (var task in _tasksList.Values)
                {
                    // An exact type match is always taken; subclasses only when includeChildren is
                    // true. Example: Get<A>(false) skips a task of type B deriving from A, while
                    // Get<A>(true) includes it.
                    if (task.GetType() == typeof(TaskType) ||
                        (includeChildren && typeof(TaskType).IsAssignableFrom(task.GetType())))
                    {
                        tasks.Add(task as TaskType);
                    }
                }
            }
            finally
            {
                _tasksLock.ExitReadLock();
            }

            return tasks;
        }

        public List<TaskType> Get<TaskType>() where TaskType : MobilityEngineTask
        {
            return Get<TaskType>(false);
        }

        public MobilityEngineTask GetById(Guid id)
        {
            try
            {
                _tasksLock.EnterReadLock();

                MobilityEngineTask task;
                // Gives null instead of throwing when the id is not registered.
                return _tasksList.TryGetValue(id, out task) ? task : null;
            }
            finally
            {
                _tasksLock.ExitReadLock();
            }
        }
    }
}
