/*
 * Parts of the full mod that the add-on does not run: the API backbone for add-on plug-ins built
 * on the full mod. The plug-in's start leaves its hook class out, and its pump runs on the tick with
 * nothing to pump here.
 */
namespace CysaRa.Api
{
    internal static class ApiHooks
    {
    }

    internal static class MidgardApi
    {
        internal static void Pump() { }
    }
}
