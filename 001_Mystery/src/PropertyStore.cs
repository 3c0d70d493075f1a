using System;

namespace MonsterLove.Data {

    /// <summary>
    /// An observable value: every assignment calls every bound handler, even with the same value,
    /// so views that step each frame follow it, and Bind calls the new handler at once with the
    /// current value, so views start in step with their model. A store bound to another follows it.
    /// </summary>
    public class PropertyStore<T> {
        T value;
        event Action<T> changed;

        public PropertyStore() { }

        public PropertyStore(T initialValue) {
            value = initialValue;
        }

        public T Value {
            get { return value; }
            set {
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

        public void Bind(PropertyStore<T> target) {
            Bind(target.Set);
        }

        public void Unbind(PropertyStore<T> target) {
            Unbind(target.Set);
        }

        void Set(T newValue) {
            Value = newValue;
        }
    }
}
