namespace PELTELOR.ElreVia.Trace.Configuration
{
    using System;

    /// <summary>
    /// This enum determines the different states of the trigger.
    /// </summary>
    [Flags]
    enum TriggerFlags : uint
    {
        /// <summary>
        /// No trigger state is set; as the zero value of a flags enum it cannot be tested with
        /// HasFlag.
        /// </summary>
        Undefined               = 0,
        /// <summary>
        /// The trigger has been defined.
        /// </summary>
        Defined                 = 0x1,
        /// <summary>
        /// Updates continue after the trigger fired; this is bit 2, and bit 1 is not used.
        /// </summary>
        UpdatesAfterTrigger     = 0x4,
    }
}
