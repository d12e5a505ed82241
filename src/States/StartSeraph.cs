using EntityStates;
using RoR2;

/// <summary>Hands the transformation to the body's state machine named "Seraph" and returns to main at once.
/// <see cref="SeraphTransform"/> then runs on that machine.</summary>
namespace CopyXSurvivor.States
{
    public class StartSeraph : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                EntityStateMachine seraph = EntityStateMachine.FindByCustomName(gameObject, "Seraph");
                // With no machine named "Seraph" nothing transforms, but this state still returns
                // to main.
                if (seraph)
                    seraph.SetNextState(new SeraphTransform());
                outer.SetNextStateToMain();
            }
        }
    }
}
