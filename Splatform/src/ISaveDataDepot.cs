using System;

namespace Splatform
{
    /// <summary>
    /// Container for save data.
    /// At the beginning of its lifetime, a depot can contain no data, but once it has been mounted, it can contain
    /// up to the specified amount of data.
    /// 
    /// The fixed size of a depot is specified at the creation of the depot via a call to
    /// <see cref="ISaveDataProvider.CreateDepot"/>. Once created, it cannot be resized, but it can later be mounted with read-write
    /// access and the save data can then be replaced by other save data via a save data progress.
    /// 
    /// Since the maximum number of depots that can be mounted is limited in general, it is necessary to explicitly
    /// unmount a depot via a call to <see cref="Unmount"/> once the save data is no longer needed.
    /// 
    /// Data in the depot is organized in a hierarchical fashion, much like a file system.
    /// Paths can be made up from file and folder names, separated by a "/" (or "\").
    /// 
    /// Additional restrictions may be imposed by the platform.
    /// </summary>
    public interface ISaveDataDepot : IFileAccess
    {
        /// <summary>
        /// Returns the name of the depot. For platforms that support multiple save data depots with the same interface,
        /// this must be the identifier that was used to mount the depot. If the platform only supports a single depot
        /// (<see cref="ISaveDataProvider.FixedDepot"/> returns true), then this must always return an empty string (the same string that
        /// is passed to <see cref="ISaveDataProvider.MountDepot"/>).
        /// </summary>
        string Name => "";

        /// <summary>
        /// Returns whether the depot is mounted. This is the case if and only if the access is not <c>SaveDataAccess.None</c>.
        /// </summary>
        bool IsMounted => Access != SaveDataAccess.None;

        /// <summary>
        /// Returns the access to the mounted depot.
        /// </summary>
        SaveDataAccess Access { get; }

        /// <summary>
        /// Unmounts the depot. When this method returns, the depot can be considered not mounted.
        /// 
        /// The return value indicates if the save data has been committed successfully.
        /// </summary>
        /// <param name="unmountMode">
        /// Unmount mode indicating if all pending changes shall be comitted or if any uncomitted changes can
        /// be discarded.
        /// </param>
        /// <returns>
        /// <c>true</c> if the depot was unmounted successfully.
        /// </returns>
        bool Unmount(UnmountMode unmountMode);

        /// <summary>
        /// Returns the point in time in UTC when the modified data will be guaranteed to be committed. It is the
        /// responsibility of the caller to ensure that the data has been correctly saved by that time.
        ///
        /// The unmount deadline can only exist if <see cref="Unmount"/> is not guaranteed to be synchronous on this platform;
        /// otherwise, it returns <c>DateTime.MaxValue</c>.
        /// </summary>
        DateTime UnmountDeadlineUtc => System.DateTime.MaxValue;
    }
}
