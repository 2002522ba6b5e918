/*
 * Declares the three methods that every updater implementation must provide.
 */
namespace LANDETRO.Common.AutoUpdate
{
    /// <summary>
    /// interface methods
    /// </summary>
    public interface IVendorUpdater
    {
        bool Init();
        void Uninit();
        /// <summary>
        /// Passing by ref lets an implementation change the caller's context variable.
        /// </summary>
        void DoWork(ref CONTEXT ctx);
    }
}
