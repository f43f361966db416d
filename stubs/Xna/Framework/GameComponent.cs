// Stand-in for the XNA Framework 3.1 game components (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent
    {
        public GameComponent(Game game)
        {
        }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        internal Action<IGameComponent> ComponentAdded;

        protected override void InsertItem(int index, IGameComponent item)
        {
            base.InsertItem(index, item);
            if (ComponentAdded != null)
            {
                ComponentAdded(item);
            }
        }
    }
}
