// Stand-in for WMI (System.Management), which Mono does not implement. It answers the one query
// the program makes, Win32_NetworkAdapterConfiguration, from the machine's real network interfaces.
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            // Other class names throw here, whereas WMI would return their instances.
            if (className != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException(className);
            List<ManagementObject> adapters = new List<ManagementObject>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                ManagementObject adapter = new ManagementObject();
                adapter.properties["IPEnabled"] = nic.OperationalStatus == OperationalStatus.Up
                    && nic.GetIPProperties().UnicastAddresses.Count > 0;
                adapter.properties["MacAddress"] = BitConverter.ToString(mac).Replace('-', ':');
                adapters.Add(adapter);
            }
            return new ManagementObjectCollection(adapters);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject : IDisposable
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // Only IPEnabled and MacAddress exist here, and any other name throws
            // KeyNotFoundException, whereas the WMI class has many more properties.
            get { return properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }
}
