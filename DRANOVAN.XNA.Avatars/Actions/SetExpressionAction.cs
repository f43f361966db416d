/*
 * A State step that, when started, casts the entity to Avatar, sets its expression to the one
 * given at construction, and then runs the base start logic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using DRANOVAN.XNA;
using DRANOVAN.XNA.Drawing;

namespace DRANOVAN.XNA.Avatars.Actions
{
    public class SetExpressionAction : State
    {
        private AvatarExpression _expression;
        public SetExpressionAction(AvatarExpression expression)
        {
            _expression = expression;
        }

        protected override void OnStart(Entity entity)
        {
            Avatar avatar = ((Avatar)entity);
            avatar.Expression = _expression;
            base.OnStart(entity);            
        }
    }
}
