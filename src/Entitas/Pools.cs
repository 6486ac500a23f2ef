/*
 * Keeps one lazily created shared Pools object, which can be swapped or reset to null so the next
 * read builds a new one, and builds a Pool from a component count, names and types.
 */
using System;
namespace Entitas {
    public partial class Pools {

        static Pools _sharedInstance = null;

        public Pools() {
        }

        public static Pools sharedInstance {
            get {
                if (_sharedInstance == null) {
                    _sharedInstance = new Pools();
                }

                return _sharedInstance;
            }
            set { _sharedInstance = value; }
        }

        public static Pool CreatePool(string poolName, int totalComponents, string[] componentNames, Type[] componentTypes) {
            return new Pool(totalComponents, 0, new PoolMetaData(poolName, componentNames, componentTypes));
        }
    }
}
