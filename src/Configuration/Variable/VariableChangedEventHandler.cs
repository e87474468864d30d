namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    using System;

    /// <summary>
    /// Representation of the OnVariableSettingsChanged event.
    /// </summary>
    /// <param name="sender">The object that raised the event.</param>
    /// <param name="e">An object derived from EventArgs</param>
    public delegate void VariableChangedEventHandler(object sender, VariableChangedEventArgs e);
}
