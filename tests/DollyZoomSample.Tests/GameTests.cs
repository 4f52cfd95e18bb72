/*
 * Drives the real DollyZoomSample through MonoGame one frame at a time and checks its private
 * state by reflection. Start builds a game and runs one frame so its models and camera are set up.
 * Frames holds keys for a number of frames, then releases them. Field reads private fields by
 * name, and AssertCamera checks how angle, distance and both matrices relate. Every test wraps its
 * game in using, so it is disposed when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DollyZoomSample.Tests
{
    /// <summary>
    /// Runs the real game a frame at a time under Xvfb. One class, so only one Game exists at once.
    /// </summary>
    public class GameTests
    {
        // Update's h: targetDistance times atan(pi/2).
        static readonly float H = 100 * (float)Math.Atan(MathHelper.ToRadians(90));

        /// <summary>
        /// Looks up a non-public instance field by name and casts or unboxes its value to T; if the
        /// name is not found, GetField returns null and the call throws.
        /// </summary>
        static T Field<T>(Game game, string name)
        {
            return (T)typeof(DollyZoomSample).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        /// <summary>
        /// Holds the given keys through MonoGame's own keyboard state, as its SDL event loop does.
        /// </summary>
        static void Hold(params Keys[] keys)
        {
            // SetKeys is non-public, so it is reached by reflection; calling Hold with no keys
            // passes an empty list, which Frames uses to release keys.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new List<Keys>(keys) });
        }

        static DollyZoomSample Start()
        {
            DollyZoomSample game = new DollyZoomSample();
            // The first RunOneFrame runs initialization and content loading, so fields read right
            // after Start are already filled.
            game.RunOneFrame();
            return game;
        }

        static float Frames(DollyZoomSample game, int count, params Keys[] keys)
        {
            Hold(keys);
            for (int i = 0; i < count; i++)
                game.RunOneFrame();
            // Releasing the keys here keeps them from carrying into later frames or the next call.
            Hold();
            return Field<float>(game, "fieldOfView");
        }

        /// <summary>
        /// The camera distance keeps the view H high at the look-at point, so the target keeps its
        /// size on screen, and both matrices were rebuilt from the angle and the distance.
        /// </summary>
        static void AssertCamera(DollyZoomSample game)
        {
            float fieldOfView = Field<float>(game, "fieldOfView");
            float distance = Field<float>(game, "cameraDistance");
            Assert.Equal(H, 2 * distance * (float)Math.Tan(fieldOfView / 2), 0.01f);
            Assert.Equal(-distance, Field<Matrix>(game, "view").M43, 0.01f);
            // For a perspective field-of-view projection, M22 is 1/tan(fov/2), so this shows the
            // projection was rebuilt from the current angle.
            Assert.Equal(1 / (float)Math.Tan(fieldOfView / 2), Field<Matrix>(game, "projection").M22, 0.0001f);
        }

        [Fact]
        public void StartLoadsTheModelsAndPlacesTheCamera()
        {
            using (DollyZoomSample game = Start())
            {
                Assert.NotNull(Field<Model>(game, "dude"));
                Assert.NotNull(Field<Model>(game, "tank"));
                Assert.NotNull(Field<Model>(game, "checkeredScene"));
                // Worked example at 45°: H ≈ 100.39 and tan(22.5°) ≈ 0.4142, so distance = 100.39
                // / 0.8284 ≈ 121.18.
                Assert.Equal(121.18f, Field<float>(game, "cameraDistance"), 0.01f);
            }
        }

        [Fact]
        public void QWidensTheLensAndBringsTheCameraInAndANarrowsIt()
        {
            using (DollyZoomSample game = Start())
            {
                float start = Field<float>(game, "cameraDistance");
                float wide = Frames(game, 5, Keys.Q);
                Assert.True(wide > MathHelper.ToRadians(45));
                float near = Field<float>(game, "cameraDistance");
                Assert.True(near < start);
                AssertCamera(game);

                Assert.True(Frames(game, 5, Keys.A) < wide);
                Assert.True(Field<float>(game, "cameraDistance") > near);
                AssertCamera(game);
            }
        }

        [Fact]
        public void TheAngleStaysBetweenTenAndEightyNineDegreesAndQAndACancel()
        {
            using (DollyZoomSample game = Start())
            {
                // 90 frames of Q reach the 89° upper clamp and 120 frames of A reach the 10° lower
                // one.
                Assert.Equal(MathHelper.ToRadians(89), Frames(game, 90, Keys.Q), 0.0001f);
                Assert.Equal(MathHelper.ToRadians(10), Frames(game, 120, Keys.A), 0.0001f);
                // Holding both keys at the lower clamp must leave the angle at 10°.
                Assert.Equal(MathHelper.ToRadians(10), Frames(game, 5, Keys.Q, Keys.A), 0.0001f);
            }
        }

        [Fact]
        public void EscapeEndsTheGame()
        {
            using (DollyZoomSample game = Start())
            {
                bool exiting = false;
                game.Exiting += (sender, args) => exiting = true;
                // A frame with no keys held comes first, to show that running alone does not raise
                // Exiting.
                Frames(game, 1);
                Assert.False(exiting);
                Frames(game, 1, Keys.Escape);
                Assert.True(exiting);
            }
        }
    }
}
