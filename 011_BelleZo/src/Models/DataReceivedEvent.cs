/*
 * Defines the handler signature for events that deliver received data through
 * DataReceivedEventArgs.
 */
namespace BelleZo.Models
{
    public delegate void DataReceivedEvent(object sender, DataReceivedEventArgs e);
}
