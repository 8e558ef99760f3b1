using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace GameMachine
{
    /// <summary>
    /// Animates a skinned model: the model's Tag must hold the SkinningData that a skinned-model
    /// content processor stores there.
    /// </summary>
    public class cModelAnimator
    {
        private Model model;
        private AnimationPlayer animationPlayer;

        public cModelAnimator(Model model)
        {
            this.model = model;
            animationPlayer = new AnimationPlayer((SkinningData)model.Tag);
        }

        public Model getModel()
        {
            return model;
        }

        public AnimationPlayer getAnimationPlayer()
        {
            return animationPlayer;
        }
    }
}
