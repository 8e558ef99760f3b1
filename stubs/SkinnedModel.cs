// Stand-in for the SkinnedModel animation library that XNA games add (no registry serves it):
// only the skinning data and the skin transforms of the pose that a player holds.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// What a skinned-model content processor stores in a Model's Tag.
    /// </summary>
    public class SkinningData
    {
        public SkinningData(List<Matrix> bindPose, List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        /// <summary>
        /// Each bone's transform relative to its parent.
        /// </summary>
        public List<Matrix> BindPose { get; private set; }

        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>
        /// Each bone's parent index; parents come before their children, the root's is -1.
        /// </summary>
        public List<int> SkeletonHierarchy { get; private set; }
    }

    /// <summary>
    /// Holds a pose of a skeleton (the bind pose) and gives the skin transforms for it.
    /// </summary>
    public class AnimationPlayer
    {
        private readonly SkinningData skinningData;
        private readonly Matrix[] boneTransforms;
        private readonly Matrix[] worldTransforms;
        private readonly Matrix[] skinTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            this.skinningData = skinningData;
            int bones = skinningData.BindPose.Count;
            boneTransforms = skinningData.BindPose.ToArray();
            worldTransforms = new Matrix[bones];
            skinTransforms = new Matrix[bones];
        }

        public Matrix[] GetSkinTransforms()
        {
            for (int bone = 0; bone < boneTransforms.Length; bone++)
            {
                int parent = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = parent < 0 ? boneTransforms[bone] : boneTransforms[bone] * worldTransforms[parent];
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
            }
            return skinTransforms;
        }
    }
}
