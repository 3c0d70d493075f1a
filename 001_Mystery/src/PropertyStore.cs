using System;

namespace MonsterLove.Data {

    /// <summary>
    /// An observable value: setting a different value calls every bound handler, and Bind calls
    /// the new handler at once with the current value, so views start in step with their model.
    /// </summary>
    public class PropertyStore<T> {
        T value;
        event Action<T> changed;

        public PropertyStore(T initialValue) {
            value = initialValue;
        }

        public T Value {
            get { return value; }
            set {
                if (Equals(this.value, value)) return;
                this.value = value;
                if (changed != null) changed(value);
            }
        }

        public void Bind(Action<T> handler) {
            changed += handler;
            handler(value);
        }

        public void Unbind(Action<T> handler) {
            changed -= handler;
        }
    }
}
