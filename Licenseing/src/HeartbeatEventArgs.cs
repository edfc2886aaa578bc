using System;

/**
 * @file HeartbeatEventArgs.cs
 */

/**
 * @class HeartbeatEventArgs
 * @brief Provides event data for heartbeat events.
 */
public class HeartbeatEventArgs : EventArgs
{
    /**
     * @property NewLeaseExpiry
     * @brief Gets or sets the new lease expiry time.
     */
    public string NewLeaseExpiry { get; set; }

    /**
     * @property TimeRemaining
     * @brief Gets or sets the time remaining until the lease expires.
     */
    public TimeSpan? TimeRemaining { get; set; }
}
