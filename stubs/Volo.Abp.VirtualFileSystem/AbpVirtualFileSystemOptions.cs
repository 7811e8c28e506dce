// Stand-in for the Volo.Abp.VirtualFileSystem package, which NuGet does not serve here: the options
// and the AddEmbedded call NewsModule makes.
using Microsoft.Extensions.FileProviders;
using System.Collections.Generic;

namespace Volo.Abp.VirtualFileSystem
{
    public class AbpVirtualFileSystemOptions
    {
        public VirtualFileSetList FileSets { get; } = new VirtualFileSetList();
    }

    public class VirtualFileSetList : List<IFileProvider>
    {
        /// <summary>Registers T's assembly's embedded files, whose resource names start with baseNamespace.</summary>
        public void AddEmbedded<T>(string baseNamespace)
        {
            Add(new EmbeddedFileProvider(typeof(T).Assembly, baseNamespace));
        }
    }
}
