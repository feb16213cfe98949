/*
 * One AI driving mode: entered from a previous state, it supplies targets, acceleration limits and
 * AIVariable answers.
 */
using UnityEngine;

namespace SelteNia
{
    public interface ICarIntelligenceState
    {
        float EnterState(ICarIntelligenceState prevState);
        Vector2 GetSteeringTarget();
        Vector2 GetLookAheadTarget();
        float GetMaxAcceleration();
        float FixedUpdate(float dt, float originalTimeTillStateIsOver);
        bool GetBool(AIVariable var);
        void OnCollision(Collision col);
    }
}
