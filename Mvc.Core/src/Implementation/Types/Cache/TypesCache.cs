/*
 * Maps concrete classes to the interfaces they implement and answers which classes implement a
 * given interface. Only non-dynamic assemblies located in this library's own directory are
 * scanned, plus any dynamic ones; assemblies with no file location are ignored. The static
 * constructor subscribes to AssemblyLoad first, so assemblies loaded later are added as they
 * arrive. This includes the DLLs that LoadAllDependencies loads from that directory. Lookups and
 * additions share one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mvc.Core.API.Control;
using Mvc.Core.API.Core.Item;
using Mvc.Core.API.Model;

namespace Mvc.Core.Implementation.Types.Cache
{
    internal static class TypesCache
    {
        /// <summary>
        /// The Map That holds all of the types from all assemblies and dependencies.
        /// </summary>
        private static IDictionary<List<Type>, Type> InterfacesToTypeMap;

        /// <summary>
        /// Guards the map, because load events can arrive on any thread while lookups run.
        /// </summary>
        private static readonly object MapLock = new object();

        static TypesCache()
        {
            // Subscribing before the initial scan keeps assemblies loaded during that scan from
            // being missed.
            RegisterToEvents();
            InitializeTypes();
            // Loading each DLL raises AssemblyLoad, and the event handler then adds its types to
            // the map.
            LoadAllDependencies();
        }

        internal static IEnumerable<Type> GetImplementingTypesByInterface(Type interfaceType)
        {
            lock (MapLock)
            {
                // Keys are lists, so a lookup scans every stored class. ToList copies inside the
                // lock, so callers enumerate a stable result.
                return InterfacesToTypeMap.Where(pair => pair.Key.Contains(interfaceType))
                                         .Select(pair => pair.Value)
                                         .ToList();
            }
        }

        private static void RegisterToEvents()
        {
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomainOnAssemblyLoad;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
        }

        private static void InitializeTypes()
        {
            // Keys are List<Type> compared by reference, so two classes with equal interface lists
            // never collide.
            InterfacesToTypeMap = new Dictionary<List<Type>, Type>();
            AppDomain.CurrentDomain.GetAssemblies().ToList().ForEach(PopulateAssembly);
        }

        private static void PopulateAssembly(Assembly asm)
        {
            if (!asm.IsDynamic)
            {
                if (string.IsNullOrEmpty(asm.Location))
                    return;

                // Directories are compared segment by segment, so doubled or trailing separators
                // still match, but letter case must agree.
                var asmPathArray = Path.GetDirectoryName(asm.Location).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                var dependencyPathArrays = GetDependenciesPath().Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

                if (!asmPathArray.SequenceEqual(dependencyPathArrays))
                    return;
            }

            Type[] types;
            try
            {
                types = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // A partly loadable assembly still contributes the types that did load; the failed
                // slots are null and dropped.
                types = ex.Types.Where(t => t != null).ToArray();
            }

            types.Where(IsValidType).ToList().ForEach(PopulateType);
        }

        private static void PopulateType(Type type)
        {
            // IMvcItem, IControl and IModel are left out of the key, so searching by those
            // interfaces finds nothing; IView is kept.
            var interfacesList = type.GetInterfaces().Where(t =>
            {
                return t != typeof(IMvcItem) && 
                       t != typeof(IControl) && 
                       t != typeof(IModel);
            })
                                     .ToList();
           
            lock (MapLock)
            {
                // A class whose only interfaces are the excluded ones is still stored, with an
                // empty list that no lookup matches.
                InterfacesToTypeMap.Add(interfacesList, type);
            }
        }

        private static bool IsValidType(Type type)
        {
            // Only concrete classes implementing at least one interface are kept.
            return type.IsClass && !type.IsAbstract && type.GetInterfaces().Any() ;
        }

        private static void LoadAllDependencies()
        {
            // Every DLL in this library's directory is loaded; files that fail to load are skipped
            // silently.
            Directory.GetFiles(GetDependenciesPath(), "*.dll").ToList().ForEach(LoadDependency);
        }

        private static void LoadDependency(string file)
        {
            try
            {
                Assembly.LoadFrom(file);
            }
            catch
            {
                // ignored
            }
        }

        private static void CurrentDomainOnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            PopulateAssembly(args.LoadedAssembly);
        }

        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Returns null, leaving resolution to other handlers or to the runtime's normal
            // failure.
            return null;
        }

        private static string GetDependenciesPath()
        {
            // The directory of the assembly holding this code; both the load filter and the DLL
            // scan use it.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
