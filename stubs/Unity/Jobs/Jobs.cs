// Stand-in for the engine's job system (Unity.Jobs), written from the calls the project makes.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    /// <summary>A scheduled job; here jobs run when scheduled, so a handle is always complete.</summary>
    public struct JobHandle
    {
        public bool IsCompleted => true;

        public void Complete()
        {
        }
    }

    public static class IJobExtensions
    {
        /// <summary>Runs the job at once on the calling thread.</summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }
}
