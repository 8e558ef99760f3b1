namespace GameMachine.Graphics.GraphicFX
{
    /// <summary>
    /// The kind of a particle effect (cParticleEffect._particleType).
    /// </summary>
    public enum ParticleEffectType
    {
    }
}
