using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DollyZoomSample
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class DollyZoomSample : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Matrix view;
        Matrix projection;
        float fieldOfView;

        Model dude;
        Model tank;
        Model checkeredScene;
        float cameraDistance = 5.0f;
        float targetDistance = 100;

        public DollyZoomSample()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            fieldOfView = MathHelper.ToRadians(45.0f);
            view = Matrix.CreateLookAt(new Vector3(-cameraDistance, 50.0f, 0),
                                        new Vector3(300, 50.0f, 0), Vector3.Up);
            // Update rebuilds both matrices every frame from the current angle.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fieldOfView),
                GraphicsDevice.Viewport.AspectRatio, 0.1f, 10000.0f);
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            dude = Content.Load<Model>(@"Models\Dude\dude");
            tank = Content.Load<Model>(@"Models\Tank\tank");
            checkeredScene = Content.Load<Model>(@"Models\CheckeredScene\CheckeredScene");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                this.Exit();

            // Input runs first so this frame's distance and projection use the new angle.
            HandleInput(gameTime);

            float h = targetDistance * (float)Math.Atan(MathHelper.ToRadians(90));
            // The view is h high at the look-at point whatever the angle, so distance shrinks as
            // the lens widens and the target keeps its on-screen size. At 45° the distance is
            // about 121.2.
            cameraDistance = h / (2 * (float)Math.Tan(fieldOfView / 2f));

            // The camera sits on the negative X axis at height 50, looking along +X toward the
            // models.
            view = Matrix.CreateLookAt(new Vector3(-cameraDistance, 50.0f, 0),
                                        new Vector3(0, 50.0f, 0), Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView,
                GraphicsDevice.Viewport.AspectRatio, 0.1f, 10000.0f);
            base.Update(gameTime);
        }

        private void HandleInput(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Q))
            {
                // Scaling by elapsed milliseconds gives 1 radian per second whatever the frame
                // rate. Holding Q and A together cancels out.
                fieldOfView += (float)gameTime.ElapsedGameTime.TotalMilliseconds * .001f;
            }
            if (Keyboard.GetState().IsKeyDown(Keys.A))
            {
                fieldOfView -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * .001f;
            }
            // Stopping below 90° keeps tan finite and the perspective angle under pi. The 10°
            // floor bounds how far back the camera goes.
            fieldOfView = MathHelper.Clamp(fieldOfView, MathHelper.ToRadians(10), MathHelper.ToRadians(89));
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            
            // Row-vector order: scale first, then rotate, then move.
            DrawModel(checkeredScene, 
                Matrix.CreateScale(50) 
                * Matrix.CreateRotationY(MathHelper.ToRadians(270))
                * Matrix.CreateTranslation(new Vector3(-250, 0, 0)));
            DrawModel(dude, Matrix.CreateTranslation(new Vector3(100, 0, 0)));
            DrawModel(tank, Matrix.CreateScale(0.3f) * Matrix.CreateTranslation(new Vector3(1000, 0, 0)));
            base.Draw(gameTime);
        }
        private void DrawModel(Model model, Matrix world)
        {
            // Depth testing lets nearer geometry hide farther geometry whatever the draw order.
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                // The cast throws if a mesh uses anything other than BasicEffect.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    // Bone transforms go before the world matrix so each mesh stays placed
                    // relative to its parent bones.
                    effect.World = transforms[mesh.ParentBone.Index] * world;
                    effect.View = this.view;
                    effect.Projection = this.projection;
                }
                mesh.Draw();
            }
        }
    }
}
