using System.Collections.Generic;

namespace SensorHub.Servers.Commands.RALDEZACommands
{
    public abstract class TagHandler
    {
        /// <summary>Minutes between two readings.</summary>
        public int Interval;
        /// <summary>Time of the first reading, "HH:mm:ss".</summary>
        public string CollecTime;
        public List<object> DataList;

        public abstract bool isThisTag(Tag tag);

        public abstract void resolve(Tag tag, RaldezaSession session);
    }
}
