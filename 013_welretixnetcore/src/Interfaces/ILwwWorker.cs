namespace lww
{
    /// <summary>
    /// The LWW worker the agent host registers (009's Lww.Worker.LwwWorker); the deployment
    /// controller holds it.
    /// </summary>
    public interface ILwwWorker
    {
    }
}
