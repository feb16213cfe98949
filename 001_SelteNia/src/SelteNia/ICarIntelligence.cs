/*
 * Driving controller for a car: per-tick pedal, steering, handbrake and nitro inputs, plus skill
 * setup and collision reaction.
 */
namespace SelteNia
{
    public interface ICarIntelligence
    {
        float GetAcceleration();
        float GetBrake();
        float GetSteering();
        bool GetHandbrake();
        bool GetNitro();
        float DistanceToPlayer();
        bool IsPlayerDoingWell();
        void SetClosestSteeringTarget();
        void Load(Car car);
        void SetSkill(float skill, float variation);
        float Skill { get; }
        void OnCollision(UnityEngine.Collision col);
    }
}
