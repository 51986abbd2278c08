/*
 * Declares void callback delegate types that take nothing, a bool, an object or a string.
 */
namespace BraroTor.Client.Common
{
    public delegate void FunctionInvoker();
    public delegate void MethodInvokerBool(bool on);
    public delegate void MethodInvokerObject(object obj);
    public delegate void MethodInvokerString(string str);
}
