// Stands in for Unity's registration-by-convention extension (AllClasses, WithName, WithLifetime,
// RegisterTypes), which is not served beside Unity 5.11.10: the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Lifetime;

namespace Unity.RegistrationByConvention
{
    public static class AllClasses
    {
        /// <summary>
        /// Public concrete classes of the assemblies in the application's base folder (Unity's and the framework's skipped).
        /// </summary>
        public static IEnumerable<Type> FromAssembliesInBasePath()
        {
            // Unity's version takes arguments for including system and Unity assemblies and for
            // skipping load errors; here files named Unity., System. or Microsoft. are always
            // skipped and every load error is swallowed.
            var types = new List<Type>();
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                var name = Path.GetFileName(file);
                if (name.StartsWith("Unity.", StringComparison.OrdinalIgnoreCase) || name.StartsWith("System.", StringComparison.OrdinalIgnoreCase) || name.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                try
                {
                    var assembly = Assembly.LoadFrom(file);
                    Type[] found;
                    try
                    {
                        found = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        found = ex.Types.Where(t => t != null).ToArray();
                    }
                    types.AddRange(found.Where(t => t.IsClass && !t.IsAbstract && t.IsVisible));
                }
                catch (Exception)
                {
                    // not a loadable assembly
                }
            }
            return types;
        }
    }

    public static class WithName
    {
        public static string TypeName(Type type)
        {
            return type.Name;
        }

        public static string Default(Type type)
        {
            return null;
        }
    }

    public static class WithLifetime
    {
        public static ITypeLifetimeManager ContainerControlled(Type type)
        {
            return new ContainerControlledLifetimeManager();
        }

        public static ITypeLifetimeManager Transient(Type type)
        {
            return new TransientLifetimeManager();
        }
    }

    public static class UnityContainerRegistrationByConventionExtensions
    {
        public static IUnityContainer RegisterTypes(this IUnityContainer container, IEnumerable<Type> types, Func<Type, IEnumerable<Type>> getFromTypes, Func<Type, string> getName, Func<Type, ITypeLifetimeManager> getLifetimeManager)
        {
            foreach (var type in types)
            {
                foreach (var from in getFromTypes(type))
                {
                    // Unlike Unity's RegisterTypes, which throws on a mapping already present
                    // unless told to overwrite, this makes no such check.
                    container.RegisterType(from, type, getName(type), getLifetimeManager(type));
                }
            }
            return container;
        }
    }
}
