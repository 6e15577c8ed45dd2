/// <summary>
/// Says why iCloud key-value data changed, and is carried as the Reason of a
/// JCloudDataExternalChange. Unlike a server change or an initial sync, the quota-violation and
/// account-change reasons both warn that local data may have been lost, so handlers need to treat
/// those two as possible data loss.
/// </summary>
public enum JCloudDataChangeReason
{
	/**
	 * @brief Indicates that there were external changes that were saved into iCloud server and imported to the application.
	 */
    JCloudDataServerChange,

    /**
	 * @brief Indicates that there was not initial value and changes had been taken from iCloud server. No data has been lost in this case.
	 */
    JCloudDataInitialSyncChange,

    /**
	 * @brief Indicates that the data quota had been exceeded. The quota has been cleared up. The data may have been lost because the quota has been cleared up.
	 */
    JCloudDataQuotaViolationChange,

    /**
	 * @brief Indicates that the iCloud account has been changed. The data may have been lost because there were external changes were taken from iCloud server.
	 */
    JCloudDataAccountChange
};
