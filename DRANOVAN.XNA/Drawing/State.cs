using Microsoft.Xna.Framework;
using DRANOVAN.XNA.Games;

namespace DRANOVAN.XNA.Drawing
{
    /// <summary>
    /// An action queued on an entity: started once, then ticked every update until Complete.
    /// </summary>
    public class State
    {
        private bool _started;

        /// <summary>
        /// By default complete as soon as started; a state that lasts over several ticks overrides
        /// this.
        /// </summary>
        public virtual bool Complete
        {
            get { return _started; }
        }

        protected virtual void OnStart(Entity entity)
        {
        }

        protected virtual void OnTick(DRANOVANGame game, Entity entity, GameTime deltaT)
        {
        }

        internal void Start(Entity entity)
        {
            OnStart(entity);
            // Set after OnStart, so Complete is still false while OnStart runs.
            _started = true;
        }

        internal void Tick(DRANOVANGame game, Entity entity, GameTime gameTime)
        {
            OnTick(game, entity, gameTime);
        }
    }
}
