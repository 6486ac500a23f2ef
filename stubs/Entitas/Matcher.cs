/*
 * Replaces part of the Entitas library (not the real library): IMatcher and the AllOf Matcher
 * that the generated GameMatcher builds.
 */
using System.Linq;

namespace Entitas {
    public interface IMatcher {
        bool Matches(Entity entity);
    }

    public class Matcher : IMatcher {
        public string[] componentNames;
        readonly int[] _allOfIndices;

        Matcher(int[] allOfIndices) {
            _allOfIndices = allOfIndices.Distinct().OrderBy(i => i).ToArray();
        }

        public static IMatcher AllOf(params int[] indices) {
            return new Matcher(indices);
        }

        public bool Matches(Entity entity) {
            return _allOfIndices.All(entity.HasComponent);
        }
    }
}
