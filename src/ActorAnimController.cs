/*
 * Drives the avatar's Animator by setting two bool parameters, IsRun and IsHurt, so that exactly
 * one of them is true after each call. The Animator is read once from the actor's avatar at
 * construction.
 */
using UnityEngine;

namespace Game
{
    public class ActorAnimController
    {
        private Actor mActor;

        private Animator mAnimator;

        public ActorAnimController(Actor rActor)
        {
            mActor = rActor;
            mAnimator = mActor.AvatarGo.GetComponent<Animator>();
        }

        public void Run()
        {
            mAnimator.SetBool("IsRun", true);
            mAnimator.SetBool("IsHurt", false);
        }

        public void Hurt()
        {
            mAnimator.SetBool("IsRun", false);
            mAnimator.SetBool("IsHurt", true);
        }
    }
}
