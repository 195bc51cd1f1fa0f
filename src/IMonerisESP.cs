/*
 * Defines the COM-visible contract: set a request, run it, read the response.
 */
using System;
using System.Runtime.InteropServices;

namespace MonerisESP
{
    [Guid("8F84C0AD-86C3-4055-96F9-FE9ACBA697CD")]
    public interface IMonerisESP
    {
        string strRequest { set; }
        string strResponse { get; }

        bool DoTrans();
        }
}
