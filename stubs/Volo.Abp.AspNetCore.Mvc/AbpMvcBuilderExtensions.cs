// Stand-in for the Volo.Abp.AspNetCore.Mvc package, which NuGet does not serve here: the one
// IMvcBuilder extension NewsModule calls.
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using System.Linq;
using System.Reflection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpMvcBuilderExtensions
    {
        /// <summary>Adds the assembly's application parts (controllers, compiled views) unless the part manager holds that assembly.</summary>
        public static IMvcBuilder AddApplicationPartIfNotExists(this IMvcBuilder mvcBuilder, Assembly assembly)
        {
            if (!mvcBuilder.PartManager.ApplicationParts.OfType<AssemblyPart>().Any(p => p.Assembly == assembly))
            {
                mvcBuilder.AddApplicationPart(assembly);
            }
            return mvcBuilder;
        }
    }
}
