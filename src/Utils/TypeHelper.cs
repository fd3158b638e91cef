using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;

namespace Celeste.Mod.BondingHelper.Utils {
    internal static class TypeHelper {
        private static Type[] AllEntityTypes;

        /// <summary>
        /// Names match either a full type name or a short name, case-sensitively and trimmed of
        /// surrounding spaces, so "A, B" matches "B".
        /// </summary>
        public static HashSet<Type> ParseTypeList(string list) {
            string[] split = list.Split(',', StringSplitOptions.TrimEntries);
            // The entity type list is built once and cached for every later call.
            if (AllEntityTypes == null) {
                AllEntityTypes = Helpers.FakeAssembly.GetFakeEntryAssembly().GetTypes().Where((Type t) => t.IsSubclassOf(typeof(Entity))).ToArray();
            }
            return new HashSet<Type>(AllEntityTypes.Where((Type t) => split.Contains(t.FullName, StringComparer.Ordinal) || split.Contains(t.Name, StringComparer.Ordinal)));
        }
    }
}
