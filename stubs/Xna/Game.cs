// Stand-in for the XNA Framework 3.1 game host: Run loops Update and Draw at fixed 1/60 s steps
// until Exit, Tick runs one frame, and the window is the terminal (its title is echoed there, and
// keys typed there are down for one frame).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; private set; }
        public TimeSpan ElapsedRealTime { get; private set; }
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// A second service of the same type replaces the first here, unlike XNA, which throws
        /// ArgumentException.
        /// </summary>
        public void AddService(Type type, object provider) { services[type] = provider; }

        public object GetService(Type type)
        {
            object service;
            services.TryGetValue(type, out service);
            return service;
        }
    }

    public class GameWindow
    {
        private string echoed = "";
        private Stopwatch sinceEcho;

        public string Title { get; set; } = "";

        // Run each frame: a changed title is echoed once a second has passed since the last echo.
        internal void echo()
        {
            if (Title == echoed || (sinceEcho != null && sinceEcho.Elapsed.TotalSeconds < 1)) return;
            Console.WriteLine(Title);
            echoed = Title;
            sinceEcho = Stopwatch.StartNew();
        }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }

    public class Game : IDisposable
    {
        private static readonly TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        private TimeSpan total = TimeSpan.Zero;
        private bool initialized, exiting;

        public Game()
        {
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            Window = new GameWindow();
        }

        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; set; }
        public GameWindow Window { get; private set; }
        public bool IsMouseVisible { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return ((IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        protected virtual void Initialize() { LoadContent(); }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Exit() { exiting = true; }

        public void Tick()
        {
            if (!initialized)
            {
                ((GraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceService))).CreateDevice();
                Initialize();
                initialized = true;
            }
            total += step;
            // Real time is the simulated total too, so TotalRealTime and ElapsedRealTime do not
            // follow the wall clock as they do in XNA.
            GameTime gameTime = new GameTime(total, step, total, step);
            Update(gameTime);
            Draw(gameTime);
            Window.echo();
        }

        public void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!exiting)
            {
                if (!Console.IsInputRedirected)
                {
                    List<Keys> typed = new List<Keys>();
                    while (Console.KeyAvailable) typed.Add((Keys)Console.ReadKey(true).Key);
                    Keyboard.SetState(new KeyboardState(typed.ToArray()));
                }
                Tick();
                TimeSpan ahead = total - clock.Elapsed;
                if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
            }
            UnloadContent();
        }

        public void Dispose() { }
    }
}
