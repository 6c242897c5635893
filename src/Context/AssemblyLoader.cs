namespace SelsaRo.U8.Framework.InvokeService.AssemblyUtil
{
    /// <summary>
    /// Held by clsLogin for the process; nothing is loaded through it yet.
    /// </summary>
    public class AssemblyLoader
    {
    }
}
