/*
 * Reads, creates and deletes routes through native IP Helper calls, and turns every nonzero native
 * status into a Win32Exception via CheckResult. EnumerateRoutes copies the native forward table
 * into RouteEntry values one by one. AddRoute converts the addresses to integers and builds a row
 * whose metric comes from GetInterfaceMetric before creating it natively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using IpRangeUtilities;
using RouteEntry = NativeInterop.IpHelperApi.RouteEntry;
using RouteRowValue = NativeInterop.IpHelperApi.RouteRowValue;

namespace NativeRouteTables
{
    internal static class NativeRouteTableApi
    {
        public static IEnumerable<RouteEntry> EnumerateRoutes()
        {
            var size = 0;
            // This call passes no buffer, so it only writes the required byte count into size; its
            // status is not checked.
            NativeInterop.IpHelperApi.GetIpForwardTable(IntPtr.Zero, ref size, false);
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                CheckResult(NativeInterop.IpHelperApi.GetIpForwardTable(buffer, ref size, false));
                // The buffer holds a 4-byte row count followed by rows of rowSize bytes, so row i
                // starts at buffer + 4 + i * rowSize; with a rowSize of 56, row 2 starts at offset
                // 116.
                var count = Marshal.ReadInt32(buffer);
                var rowSize = Marshal.SizeOf<RouteEntry>(default(RouteEntry));
                var current = new IntPtr(buffer.ToInt64() + 4);
                // Rows are yielded lazily, so the buffer is freed only when the loop ends or the
                // caller disposes the enumerator.
                for (var i = 0; i < count; i++)
                {
                    var row = (RouteEntry)Marshal.PtrToStructure(current, typeof(RouteEntry));
                    current = new IntPtr(current.ToInt64() + rowSize);
                    yield return row;
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        public static void DeleteRoute(RouteEntry route)
        {
            CheckResult(NativeInterop.IpHelperApi.DeleteRoute(ref route));
        }

        public static uint GetInterfaceMetric(int interfaceIndex)
        {
            // Only the family and index are set as lookup keys; the native call fills in the rest,
            // including Metric.
            var row = new RouteRowValue();
            row.Family = 2u;
            row.InterfaceIndex = (uint)interfaceIndex;
            CheckResult(NativeInterop.IpHelperApi.GetIpInterfaceEntry(ref row));
            return row.Metric;
        }

        public static RouteEntry AddRoute(object destination, object mask, int interfaceIndex, IPAddress gateway = null)
        {
            var destinationValue = IpRangeHelper.ToIpv4UInt(destination);
            var maskValue = IpRangeHelper.ToIpv4UInt(mask);
            // A null gateway becomes next hop 0.
            var gatewayValue = gateway != null ? IpRangeHelper.ToIpv4UInt(gateway) : 0u;
            return CreateRouteRow(destinationValue, maskValue, interfaceIndex, gatewayValue);
        }

        private static RouteEntry CreateRouteRow(uint destination, uint mask, int interfaceIndex, uint nextHop)
        {
            var route = new RouteEntry();
            route.eBMNH4ZjFT = destination;
            route.mYQNT0st5p = mask;
            route.Q2xNqIMWh6 = nextHop;
            route.P4VNpf6hHE = interfaceIndex;
            route.V58N8A0dlO = 3;
            route.riRNevBiaJ = 3;
            // The route takes its metric from the interface, so it matches what GetInterfaceMetric
            // reports for that index.
            route.Qw3NiRoY8I = (int)GetInterfaceMetric(interfaceIndex);
            CheckResult(NativeInterop.IpHelperApi.CreateIpForwardEntry(ref route));
            return route;
        }

        private static void CheckResult(uint result)
        {
            if (result != 0)
            {
                throw new Win32Exception((int)result);
            }
        }
    }
}
