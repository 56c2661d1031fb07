/*
 * A plain stand-in for EPiServer CMS: the initialization attributes and interface that the host's
 * InitializationModule runs.
 */
using System;
using EPiServer.Framework.Initialization;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(Type dependency)
        {
        }
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);

        void Uninitialize(InitializationEngine context);

        void Preload(string[] parameters);
    }
}

namespace EPiServer.Framework.Initialization
{
    public class InitializationEngine
    {
    }
}
