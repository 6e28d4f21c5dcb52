/*
 * Base for engine events: each instance gets a process-wide sequence ID unless one is passed in,
 * and carries a Name that CopyFrom and a caption built from the type name both use.
 */
using System.Threading;

namespace sydeTix.EventDispatchAndSink
{
    #region AbstractMobilityEngineEvent

    [global::System.Serializable]
    public abstract class AbstractMobilityEngineEvent : IMobilityEngineEvent
    {
        private static int _sequence;

        /// <summary>
        /// Interlocked.Increment keeps IDs unique across threads, and the first event created gets
        /// 1.
        /// </summary>
        protected AbstractMobilityEngineEvent() : this(Interlocked.Increment(ref _sequence))
        {
        }

        protected AbstractMobilityEngineEvent(int id)
        {
            ID = id;
        }

        #region IMobilityEngineEvent Members

        public int ID { get; private set; }

        public virtual string Name { get; set; }

        public virtual string ShortCaption
        {
            get
            {
                string shortCaption = ToString();
                // Strips the namespace, then any nested-type prefix, so "A.B.Outer+Inner" becomes
                // "Inner", and the caption for ID 5 reads "Inner(name#5)".
                int iPos = shortCaption.LastIndexOf(".");
                if (iPos > 0)
                {
                    shortCaption = shortCaption.Substring(iPos + 1);
                }
                iPos = shortCaption.LastIndexOf("+");
                if (iPos > 0)
                {
                    shortCaption = shortCaption.Substring(iPos + 1);
                }
                return string.Format("{0}({1}#{2})", shortCaption, Name, ID);
            }
        }

        public virtual void CopyFrom(IMobilityEngineEvent evt)
        {
            ID = evt.ID;
            Name = evt.Name;
        }

        public virtual object Clone()
        {
            // Shallow copy, so the clone keeps the same ID.
            return MemberwiseClone();
        }

        #endregion
    }

    #endregion
}
