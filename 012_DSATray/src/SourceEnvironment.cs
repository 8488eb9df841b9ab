/*
 * Wraps a proxy SourceEnvironment enum value so that ToString returns the value's name as display
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using DSACommunicationServiceProxy;

namespace DSATray
{
    public class SourceEnvironment
    {
        public DSACommunicationServiceProxy.SourceEnvironment EnvironmentEnum { get; set; }

        public override string ToString()
        {
            return EnvironmentEnum.ToString();
        }
    }
}
