/*
 * Animates a drifting fog of glow particles and dark rotating clock sprites into an offscreen
 * target each frame before the mountain model renders. An IL hook on Ring.Draw then swaps that
 * target in for the texture of any ring whose texture name matches the space path, so such rings
 * show the animation. Particle state lives in static arrays that are seeded once on the first
 * BeforeRender and moved in place every frame after. Load and Unload attach and detach both hooks
 * together.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.Cil;

namespace Celeste.Mod.calleVex.Misc;

public static class MountainModelRenderHooks {
    private const string SpaceTexture = "Graphics/Atlases/Mountain/NTMC/0-Lobbies/space";
    private const int SpaceWidth = 2048;
    private const int SpaceHeight = 623;

    /// <summary>
    /// The target spans the same SpaceWidth by SpaceHeight area inside which the particles wrap.
    /// </summary>
    private static readonly VirtualRenderTarget FogTarget = VirtualContent.CreateRenderTarget("ntmc-fog-target", SpaceWidth, SpaceHeight);

    private static readonly Particle[] Particles = new Particle[150];
    private static readonly Particle[] ClockParticles = new Particle[40];

    private static readonly MTexture ParticleTexture = GFX.Game["util/bloomgradient"];
    private static readonly MTexture ClockParticleTexture = GFX.Game["bgs/NTMC/lobby/clockA"];

    /// <summary>
    /// Set after the first seeding, so the random start positions are drawn only once per process.
    /// </summary>
    private static bool ParticlesInitialized = false;

    internal static void Load() {
        On.Celeste.MountainModel.BeforeRender += MountainModelOnBeforeRender;
        IL.Celeste.Ring.Draw += RingOnDraw;
    }

    internal static void Unload() {
        On.Celeste.MountainModel.BeforeRender -= MountainModelOnBeforeRender;
        IL.Celeste.Ring.Draw -= RingOnDraw;
    }

    private static void MountainModelOnBeforeRender(On.Celeste.MountainModel.orig_BeforeRender orig, MountainModel self, Scene scene) {
        if (!ParticlesInitialized) {
            for (var i = 0; i < Particles.Length; i++) {
                Particles[i] = new Particle() {
                    Position = new Vector2(Calc.Random.Next(SpaceWidth), Calc.Random.Next(SpaceHeight)),
                    Velocity = new Vector2(-Calc.Random.Next(30, 80), Calc.Random.Next(-10, 10)),
                    Scale = 1f,
                    Alpha = Calc.Random.Next(33, 65) / 100f,
                };
            }

            for (var index = 0; index < ClockParticles.Length; index++) {
                ClockParticles[index] = new Particle() {
                    Position = new Vector2(Calc.Random.Next(SpaceWidth), Calc.Random.Next(SpaceHeight)),
                    Velocity = new Vector2(-Calc.Random.Next(15, 35), Calc.Random.Next(-5, 5)),
                    Scale = Calc.Random.Next(50, 100) / 100f,
                    Alpha = Calc.Random.Next(33, 65) / 100f,
                    Rotation = Calc.DegToRad * Calc.Random.Next(0, 360),
                    RotationSpeed = Calc.DegToRad * Calc.Random.Next(0, 360),
                };
            }

            ParticlesInitialized = true;
        }

        var graphics = Engine.Graphics.GraphicsDevice;
        var spriteBatch = Draw.SpriteBatch;
        
        graphics.SetRenderTarget(FogTarget);
        // Clearing to transparent drops last frame's image before redrawing.
        graphics.Clear(Color.Transparent);

        // Additive blending makes overlapping glows brighten instead of covering each other.
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
        for (var index = 0; index < Particles.Length; index++) {
            var width = ParticleTexture.Width;
            var height = ParticleTexture.Height;
            {
                // Array elements are modified by index, so the mutable struct updates stick;
                // copying one into a local would lose them.
                Particles[index].Position += Particles[index].Velocity * Engine.DeltaTime;
                // Wrap example with width 100: X = -101 becomes 2047. On the right edge, X = 2149
                // becomes 2149 - 2248 = -99, just off the left side.
                if (Particles[index].Position.X < -width) Particles[index].Position.X += SpaceWidth + width;
                if (Particles[index].Position.Y < -height) Particles[index].Position.Y += SpaceHeight + height;
                if (Particles[index].Position.X > SpaceWidth + width) Particles[index].Position.X -= SpaceWidth + width * 2;
                if (Particles[index].Position.Y > SpaceHeight + height) Particles[index].Position.Y -= SpaceHeight + height * 2;
            }

            // The origin is zero, so Position is the sprite's top-left corner.
            spriteBatch.Draw(ParticleTexture.Texture.Texture_Safe, Particles[index].Position, ParticleTexture.ClipRect, Color.White * Particles[index].Alpha, 0, Vector2.Zero, Particles[index].Scale, SpriteEffects.None, 0);
        }

        spriteBatch.End();
        // The second pass uses alpha blending with a black tint, so clock sprites darken the fog
        // rather than adding light.
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
        for (var index = 0; index < ClockParticles.Length; index++) {
            var width = ClockParticleTexture.Width;
            var height = ClockParticleTexture.Height;

            {
                ClockParticles[index].Position += ClockParticles[index].Velocity * Engine.DeltaTime;
                // Subtracting the speed spins each clock in the negative direction.
                ClockParticles[index].Rotation -= ClockParticles[index].RotationSpeed * Engine.DeltaTime;
                if (ClockParticles[index].Position.X < -width) ClockParticles[index].Position.X += SpaceWidth + width;
                if (ClockParticles[index].Position.Y < -height) ClockParticles[index].Position.Y += SpaceHeight + height;
                if (ClockParticles[index].Position.X > SpaceWidth + width) ClockParticles[index].Position.X -= SpaceWidth + width * 2;
                if (ClockParticles[index].Position.Y > SpaceHeight + height) ClockParticles[index].Position.Y -= SpaceHeight + height * 2;
            }
            
            spriteBatch.Draw(ClockParticleTexture.Texture.Texture_Safe, ClockParticles[index].Position, ClockParticleTexture.ClipRect, Color.Black * ClockParticles[index].Alpha,
                ClockParticles[index].Rotation, new Vector2(width / 2f, height / 2f), ClockParticles[index].Scale, SpriteEffects.None, 0);
        }

        spriteBatch.End();
        
        // The target is filled before orig, so it is ready when the model draws its rings.
        orig(self, scene);
    }

    private static void RingOnDraw(ILContext il) {
        var cursor = new ILCursor(il);

        // Stops right after the ring's Texture field is read and Texture_Safe is called, leaving
        // the Texture2D on the IL stack.
        if(!cursor.TryGotoNext(MoveType.After,
               i => i.MatchLdfld<Ring>("Texture"),
               i => i.MatchCallvirt<VirtualTexture>("get_Texture_Safe"))) {
            // Without a match, Ring.Draw is left unchanged.
            Logger.Log(LogLevel.Info, "DEBUG", "FUCK");
            return;
        }

        // Pushes the ring. The delegate consumes the Texture2D and the ring and leaves its result
        // as the texture the draw uses.
        cursor.EmitLdarg0();
        cursor.EmitDelegate<Func<Texture2D, Ring, Texture2D>>(SwapTexture);
    }

    /// <summary>
    /// Rings whose texture name is not the space path keep their own texture.
    /// </summary>
    private static Texture2D SwapTexture(Texture2D orig, Ring self) {
        if (self.Texture.Name != SpaceTexture)
            return orig;
        return FogTarget.Target;
    }

    private struct Particle {
        public Vector2 Position;
        public Vector2 Velocity;
        public float Scale;
        public float Alpha;
        public float Rotation;
        public float RotationSpeed;
    }
}
