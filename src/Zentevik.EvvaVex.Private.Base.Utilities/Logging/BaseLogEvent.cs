namespace Zentevik.EvvaVex.Private.Base.Utilities.Logging
{
    /// <summary>
    /// A log event of a component; it is on when the Wall switches its name on.
    /// </summary>
    public class BaseLogEvent
    {
        private int oid;
        private int id;
        private string name;

        /// <summary>
        /// Keeps the component id, the event id and the name of the event.
        /// </summary>
        public BaseLogEvent Init(int oid, int id, string name)
        {
            this.oid = oid;
            this.id = id;
            this.name = name;
            return this;
        }

        /// <summary>
        /// True when the Wall setting of this event's name is on.
        /// </summary>
        public bool isOn
        {
            get { return Wall.RootGetBoolean(name, false); }
        }

        /// <summary>
        /// The event's name with its ids.
        /// </summary>
        public override string ToString()
        {
            return name + "(" + oid + "." + id + ")";
        }
    }
}
