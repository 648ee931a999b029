/*
 * Exposes two parameterless methods that play the configured building-hit or flesh-hit audio type
 * through the inherited PlaySound.
 */
using Obbenor.Game.Data;

namespace Obbenor.Game.Unity
{
    public class ZombieSoundEffectHandler : PlaySoundEffect
    {
        public AudioDataType AttackBuildingSoundType;
        public AudioDataType AttackFleshSoundType;

        public void PlayAttackBuildingSound()
        {
            PlaySound(AttackBuildingSoundType);
        }

        public void PlayAttackFleshSound()
        {
            PlaySound(AttackFleshSoundType);
        }
    }
}
