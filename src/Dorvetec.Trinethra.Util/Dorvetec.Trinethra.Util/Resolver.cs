/*
 * Wraps one process-wide Unity container that every method here shares: the Register overloads add
 * mappings to it and the Resolve overloads read from it, so a registration must run before the
 * matching resolve. Resolve failures are swallowed, written to the console and turned into
 * default(T), which is null for reference types, while registration failures are rethrown to the
 * caller.
 */
using System;
using Unity;
using Unity.RegistrationByConvention;
using System.Linq;

namespace Dorvetec.Trinethra.Util
{
    public static class Resolver
    {
        internal static IUnityContainer container = new UnityContainer();

        /// <summary>
        /// The name must match a registration name; for types added through Register&lt;I&gt;, that
        /// name is the implementing class's simple name.
        /// </summary>
        public static T Resolve<T>(string name)
        {
            try
            {
                return container.Resolve<T>(name);
            }
            catch (Exception ex)
            {
                Console.Write(ex);
                return default(T);
            }
        }

        public static T Resolve<T>()
        {
            try
            {
                return container.Resolve<T>();
            }
            catch (Exception ex)
            {
                Console.Write(ex);
                return default(T);
            }
        }

        public static void Register<I>(bool isSingleton = false)
        {
            try
            {
                var parentType = typeof(I);
                var copyDllsType = AllClasses.FromAssembliesInBasePath();
                var types = copyDllsType.Where( t => parentType.IsAssignableFrom(t));
                // Keeps only the first class for each simple name, because the registration names
                // are type names and must not collide; a second class called Foo in another
                // namespace is dropped.
                types = types.GroupBy(g => g.Name).Select(g=>g.First());

                if (isSingleton)
                {
                    // ContainerControlled shares one instance per class for the container's
                    // lifetime, while Transient builds a new instance on every resolve.
                    container.RegisterTypes(types, t => new Type[] { parentType }, WithName.TypeName, WithLifetime.ContainerControlled);
                }
                else
                {
                    container.RegisterTypes(types, t => new Type[] { parentType }, WithName.TypeName, WithLifetime.Transient);
                }

            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public static void Register<I,T>()
        {
            try
            {
                container.RegisterType( typeof(I), typeof(T));
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public static void Register<I, T>(string name)
        {
            try
            {
                container.RegisterType(typeof(I), typeof(T), name);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
