/*
 * An empty public class with no members or behaviour.
 */
namespace PconSrv.Shared
{
    public class Class1
    {
    }
}
