// Stand-in for the Ninject dependency-injection container, which the package registry does not
// serve. It holds only what the program calls: modules, Bind/Rebind → To → InSingletonScope, Get,
// and constructor injection through the [Inject] constructor (else the public constructor with the
// most parameters that all resolve). Concrete classes resolve without a binding, transiently;
// a singleton binding keeps one instance per binding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    [AttributeUsage( AttributeTargets.Constructor )]
    public sealed class InjectAttribute : Attribute
    {
    }

    public interface IKernel : IBindingRoot, IResolutionRoot
    {
        IBindingToSyntax<T> Rebind<T>();
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>( this IResolutionRoot root )
        {
            return (T)root.Get( typeof( T ) );
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly object _lock = new object();

        public StandardKernel( params INinjectModule[] modules )
        {
            foreach( var module in modules )
            {
                module.OnLoad( this );
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingSyntax<T>( Add( typeof( T ), false ) );
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            return new BindingSyntax<T>( Add( typeof( T ), true ) );
        }

        public IBindingToSyntax<object> Bind( Type service )
        {
            return new BindingSyntax<object>( Add( service, false ) );
        }

        public object Get( Type service )
        {
            lock( _lock )
            {
                // A service that cannot be resolved raises InvalidOperationException in this stub,
                // where Ninject throws its ActivationException.
                return Resolve( service ) ?? throw new InvalidOperationException( $"Error activating {service}: no binding and no constructor that can be resolved." );
            }
        }

        private Binding Add( Type service, bool replace )
        {
            lock( _lock )
            {
                // Binding a service a second time throws here; Ninject itself keeps both bindings
                // and throws an ActivationException only when Get finds more than one that
                // matches.
                if( !replace && _bindings.ContainsKey( service ) )
                {
                    throw new InvalidOperationException( $"{service} is already bound; use Rebind." );
                }
                return _bindings[service] = new Binding { Implementation = service };
            }
        }

        private object Resolve( Type service )
        {
            if( _bindings.TryGetValue( service, out var binding ) )
            {
                if( binding.Instance != null )
                {
                    return binding.Instance;
                }
                var instance = Create( binding.Implementation );
                if( binding.Singleton )
                {
                    binding.Instance = instance;
                }
                return instance;
            }
            return Create( service );
        }

        private bool CanResolve( Type type )
        {
            return _bindings.ContainsKey( type ) || ( type.IsClass && !type.IsAbstract && type != typeof( string ) );
        }

        private object Create( Type type )
        {
            if( !type.IsClass || type.IsAbstract )
            {
                return null;
            }
            var constructors = type.GetConstructors( BindingFlags.Public | BindingFlags.Instance );
            var constructor = constructors.FirstOrDefault( c => c.IsDefined( typeof( InjectAttribute ) ) )
                ?? constructors.OrderByDescending( c => c.GetParameters().Length )
                    .FirstOrDefault( c => c.GetParameters().All( p => CanResolve( p.ParameterType ) ) );
            if( constructor == null )
            {
                return null;
            }
            var arguments = constructor.GetParameters().Select( p => Resolve( p.ParameterType )
                ?? throw new InvalidOperationException( $"Error activating {type}: parameter {p.Name} of type {p.ParameterType} can't be resolved." ) );
            return constructor.Invoke( arguments.ToArray() );
        }

        private sealed class BindingSyntax<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
        {
            private readonly Binding _binding;

            public BindingSyntax( Binding binding )
            {
                _binding = binding;
            }

            public IBindingInSyntax<T> To<TImplementation>() where TImplementation : T
            {
                return To( typeof( TImplementation ) );
            }

            public IBindingInSyntax<T> To( Type implementation )
            {
                _binding.Implementation = implementation;
                return this;
            }

            public void InSingletonScope()
            {
                _binding.Singleton = true;
            }
        }

        private sealed class Binding
        {
            public Type Implementation;
            public bool Singleton;
            public object Instance;
        }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingRoot
    {
        IBindingToSyntax<T> Bind<T>();
        IBindingToSyntax<object> Bind( Type service );
    }

    public interface IResolutionRoot
    {
        object Get( Type service );
    }

    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingInSyntax<T> To( Type implementation );
    }

    public interface IBindingInSyntax<T>
    {
        void InSingletonScope();
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        void OnLoad( IKernel kernel );
    }

    /// <summary>
    /// A set of bindings that a kernel loads when it is created.
    /// </summary>
    public abstract class NinjectModule : INinjectModule, IBindingRoot
    {
        public IKernel Kernel { get; private set; }

        public void OnLoad( IKernel kernel )
        {
            Kernel = kernel;
            Load();
        }

        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>()
        {
            return Kernel.Bind<T>();
        }

        public IBindingToSyntax<object> Bind( Type service )
        {
            return Kernel.Bind( service );
        }
    }
}
