using System.Linq;
using System.Runtime.InteropServices;

namespace GoogleConnect
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IGoogleConnector
    {
        /// <summary>
        /// Invokes a method from the REST-API
        /// </summary>
        string InvokeGoogle(string name, string request);
    }
}
