// Stand-in for the CAD host's object persistence API (Bentley.CifNET.Objects): plain in-memory implementation for building and testing.
using System.Collections.Generic;

namespace Bentley.CifNET.Objects
{
    /// <summary>
    /// Where the model's objects are saved.
    /// </summary>
    public interface IObjectSpace
    {
        void PersistChanges(object item);
        void StartTransientMode();
        void PersistTransients();
    }

    /// <summary>
    /// In-memory object space: keeps every object it is asked to persist. In transient mode the
    /// objects wait in Transients until PersistTransients.
    /// </summary>
    public class ObjectSpace : IObjectSpace
    {
        public List<object> Persisted { get; } = new List<object>();
        public List<object> Transients { get; } = new List<object>();
        public bool IsTransientMode { get; private set; }

        public void PersistChanges(object item)
        {
            if (item == null)
            {
                return;
            }
            List<object> target = IsTransientMode ? Transients : Persisted;
            if (!target.Contains(item))
            {
                target.Add(item);
            }
        }

        public void StartTransientMode()
        {
            IsTransientMode = true;
        }

        public void PersistTransients()
        {
            foreach (object item in Transients)
            {
                if (!Persisted.Contains(item))
                {
                    Persisted.Add(item);
                }
            }
            Transients.Clear();
            IsTransientMode = false;
        }
    }
}
