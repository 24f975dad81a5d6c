using System;
namespace Splatform
{
    /// <summary>
    /// Provider for save data.
    /// <para>
    /// The SDK represents individual save games with save data depots, that can be individually mounted and unmounted.
    /// </para>
    /// <para>
    /// On platforms that support only a single save data depot, <see cref="ISaveDataProvider.FixedDepot"/> returns true and
    /// does not support creation or deletion of depots. The single depot required for its operation is automatically
    /// created (it already exists when the function that queries the existing depots is called).
    /// </para>
    /// <para>
    /// If <see cref="ISaveDataProvider.FixedDepot"/> returns false, the platform support <see cref="MaximumMountedDepots"/> simultaneously
    /// mounted depots. Depots can be created via <see cref="CreateDepot"/> and deleted via
    /// <see cref="DeleteDepot"/>.
    /// Interaction with the depot is possible only after the depot has been successfully mounted via <see cref="MountDepot"/>.
    ///
    /// The allocated storage is available via <see cref="TotalStorage"/>, the granularity at which storage is assigned
    /// via <see cref="BlockSize"/>, and the amount of unallocated storage that is still available via
    /// <see cref="UnallocatedStorage"/>.
    /// </para>
    /// </summary>
    public interface ISaveDataProvider : IDisposable
    {
        /// <summary>
        /// This indicates if the necessary infrastructure to access the save data is available on the given platform.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Indicates if the save data provider has been successfully intialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Start the initialization for retrieving save data.
        /// </summary>
        /// <param name="completedHandler">
        /// Called when the initialization has finished.
        /// </param>
        void InitializeAsync(InitializeSaveDataCompletedHandler completedHandler);

        /// <summary>
        /// Indicates if the platform supports only a single, fixed depot.
        /// </summary>
        bool FixedDepot => true;

        /// <summary>
        /// Gets the maximum number of mounted depots allowed at the same time on the platform.
        /// </summary>
        uint MaximumMountedDepots => 1u;

        /// <summary>
        /// Gets the block size of the save data.
        /// If the value returned is 0, then there is no restriction and files can be created that are only
        /// a few bytes in size.
        /// <para/>
        /// If the value is &gt; 0, then the minimum file size is the block size or a multiple thereof.
        /// </summary>
        ulong BlockSize => 1ul;

        /// <summary>
        /// Returns the size of the storage allocated for all save data depots.
        /// </summary>
        ulong TotalStorage { get; }

        /// <summary>
        /// Returns the number of bytes still available for allocation. By default, this returns 0.
        /// </summary>
        ulong UnallocatedStorage => 0ul;

        /// <summary>
        /// Retrieves the names of the depots.
        /// For platforms with <see cref="FixedDepot"/> returning <c>true</c>, this is always <c>new string[] { string.Empty }</c>.
        /// </summary>
        /// <param name="depotNames">
        /// Names of the depots for the current user if true is returned.
        /// </param>
        /// <returns>true if the depot name retrieval was successful.</returns>
        bool GetDepotNames(out string[] depotNames)
        {
            // The default models a single fixed depot whose name is the empty string.
            depotNames = new string[] { "" };
            return true;
        }

        /// <summary>
        /// Creates a depot of the given size. By default, depots cannot be created.
        /// </summary>
        /// <param name="depotName">Depot name to create</param>
        /// <param name="size">Size of the depot being created</param>
        /// <returns>true if the depot was created successfully, false if something went wrong.</returns>
        bool CreateDepot(string depotName, ulong size)
        {
            // The defaults refuse to create depots, in line with FixedDepot being true.
            return false;
        }

        /// <summary>
        /// Checks if a depot exists in the list of depots retrieved by <see cref="GetDepotNames"/>
        /// </summary>
        /// <param name="depotName">Depot name to check</param>
        /// <param name="exists">true if the depot exists, false if it doesn't</param>
        /// <returns>true if the results were successfully retrieved.</returns>
        bool DepotExists(string depotName, out bool exists)
        {
            // Under the single-depot default only the empty name exists. The query itself always
            // succeeds, even when the depot is reported absent.
            exists = depotName == "";
            return true;
        }

        /// <summary>
        /// Deletes the depot with the given name, freeing up the storage it occupies.
        /// By default, depots cannot be deleted.
        /// </summary>
        /// <param name="depotName">Depot name to delete</param>
        /// <returns>true if the depot was deleted successfully.</returns>
        bool DeleteDepot(string depotName)
        {
            // Deletion is refused by default.
            return false;
        }

        /// <summary>
        /// Mounts a depot with the desired access type.
        /// </summary>
        /// <param name="depotName">Name of the depot</param>
        /// <param name="access">Access permissions for the generated IFielAccess</param>
        /// <param name="mountedDepot">The mounted <see cref="ISaveDataDepot"/> if mounted successfully, null otherwise</param>
        /// <returns><c>true</c> if the depot was mounted,
        /// <c>false</c> otherwise. In this case, <paramref name="mountedDepot"/> is set to <c>null</c>.</returns>
        bool MountDepot(string depotName, SaveDataAccess access, out ISaveDataDepot mountedDepot);
    }
}
