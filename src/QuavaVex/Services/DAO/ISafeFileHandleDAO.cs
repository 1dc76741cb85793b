using System;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// The legacy handle-based device access object.
    /// </summary>
    public interface ISafeFileHandleDAO : IDisposable
    {
    }
}
