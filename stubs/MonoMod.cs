// Stand-in for MonoMod: its generated On./IL. hooks and MonoMod.Cil; an IL hook patches for real with Lib.Harmony.
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Monocle;
using MonoMod.Cil;

namespace MonoMod.Cil {
    /// <summary>
    /// Lacks MonoMod's MoveType.AfterLabel.
    /// </summary>
    public enum MoveType { Before, After }

    /// <summary>
    /// Manipulators here edit Harmony's CodeInstruction list, whereas MonoMod's ILContext holds
    /// Mono.Cecil instructions.
    /// </summary>
    public class ILContext(List<CodeInstruction> instrs) {
        public delegate void Manipulator(ILContext il);
        public List<CodeInstruction> Instrs => instrs;
    }

    public class ILCursor(ILContext context) {
        public int Index;

        public bool TryGotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates) {
            for (var start = Index; start + predicates.Length <= context.Instrs.Count; start++) {
                if (!predicates.Select((match, i) => match(context.Instrs[start + i])).All(m => m)) continue;
                Index = moveType == MoveType.After ? start + predicates.Length : start;
                return true;
            }
            return false;
        }

        public void EmitLdarg0() => context.Instrs.Insert(Index++, new(OpCodes.Ldarg_0));
        public void EmitDelegate<T>(T callback) where T : Delegate => context.Instrs.Insert(Index++, CodeInstruction.CallClosure(callback));
    }

    public static class ILPatternMatchingExt {
        public static bool MatchLdfld<T>(this CodeInstruction i, string name) => i.opcode == OpCodes.Ldfld && i.operand is FieldInfo f && f.DeclaringType == typeof(T) && f.Name == name;
        public static bool MatchCallvirt<T>(this CodeInstruction i, string name) => i.opcode == OpCodes.Callvirt && i.operand is MethodInfo m && m.DeclaringType == typeof(T) && m.Name == name;
    }
}

// Chain wraps a method's own body in its hooks: the last added is outermost, each gets the next as orig.
namespace On.Celeste {
    public static class OuiChapterPanel {
        public delegate void orig_Render(global::Celeste.OuiChapterPanel self);
        public delegate void hook_Render(orig_Render orig, global::Celeste.OuiChapterPanel self);
        public static event hook_Render Render;
        internal static orig_Render Chain(orig_Render orig) => (Render?.GetInvocationList() ?? []).Cast<hook_Render>().Aggregate(orig, (next, hook) => self => hook(next, self));
    }

    public static class MountainModel {
        public delegate void orig_BeforeRender(global::Celeste.MountainModel self, Scene scene);
        public delegate void hook_BeforeRender(orig_BeforeRender orig, global::Celeste.MountainModel self, Scene scene);
        public static event hook_BeforeRender BeforeRender;
        internal static orig_BeforeRender Chain(orig_BeforeRender orig) =>
            (BeforeRender?.GetInvocationList() ?? []).Cast<hook_BeforeRender>().Aggregate(orig, (next, hook) => (self, scene) => hook(next, self, scene));
    }
}

namespace IL.Celeste {
    // Adding or removing a manipulator re-patches Ring.Draw with a transpiler that runs those left.
    public static class Ring {
        private static readonly List<ILContext.Manipulator> Manipulators = [];
        private static readonly Harmony Harmony = new("IL.Celeste.Ring");
        private static readonly MethodInfo Original = typeof(global::Celeste.Ring).GetMethod("Draw");

        public static event ILContext.Manipulator Draw {
            add { Manipulators.Add(value); Repatch(); }
            remove { Manipulators.Remove(value); Repatch(); }
        }

        private static void Repatch() {
            Harmony.Unpatch(Original, HarmonyPatchType.Transpiler, Harmony.Id);
            if (Manipulators.Count > 0) Harmony.Patch(Original, transpiler: new(typeof(Ring), nameof(Transpile)));
        }

        private static List<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions) {
            var il = new ILContext(instructions.ToList());
            Manipulators.ForEach(manipulator => manipulator(il));
            return il.Instrs;
        }
    }
}
