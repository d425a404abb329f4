// Stand-in for A* Pathfinding Project's Pathfinding.RVO.RVOController: local movement without avoidance; the agent
// moves straight toward the target set by SetTarget at the given speed (capped by maxSpeed).
using UnityEngine;

namespace Pathfinding.RVO
{
    public class RVOController : MonoBehaviour
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float center;
        public bool locked;

        // Runtime state, not copied by Instantiate.
        [System.NonSerialized] Vector3 target;
        [System.NonSerialized] float desiredSpeed;
        [System.NonSerialized] bool hasTarget;
        [System.NonSerialized] Vector3 forcedVelocity;
        [System.NonSerialized] bool velocityForced;

        public Vector3 velocity { get; private set; }

        public Vector3 position => transform.position;

        public void SetTarget(Vector3 pos, float speed, float maxSpeed)
        {
            target = pos;
            desiredSpeed = Mathf.Min(speed, maxSpeed);
            hasTarget = true;
        }

        // The step to take this frame from position: toward the target, never past it.
        public Vector3 CalculateMovementDelta(Vector3 position, float deltaTime)
        {
            Vector3 delta;
            if (!enabled || locked)
                delta = Vector3.zero;
            else if (velocityForced)
            {
                delta = forcedVelocity * deltaTime;
                velocityForced = false;
            }
            else if (!hasTarget)
                delta = Vector3.zero;
            else
                delta = Vector3.MoveTowards(position, target, desiredSpeed * deltaTime) - position;
            velocity = deltaTime > 0f ? delta / deltaTime : Vector3.zero;
            return delta;
        }
    }
}
