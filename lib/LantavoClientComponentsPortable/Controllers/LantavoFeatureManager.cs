using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// A part of the client (e.g. a screen) that the feature manager enables or disables.
    /// </summary>
    public interface ILantavoFeaturePart
    {
        bool IsFeatureEnabled { get; set; }
    }

    /// <summary>
    /// Names the features a part needs; the part is enabled only while all of them are claimed.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, Inherited = true )]
    public sealed class LantavoFeaturePartAttribute : Attribute
    {
        public LantavoFeaturePartAttribute( params string[] features )
        {
            Features = features;
        }

        public string[] Features { get; }
    }

    /// <summary>
    /// Keys of the server's features.
    /// </summary>
    public static class LantavoFeatures
    {
        public const string UserAdmin = "UserAdmin";
    }

    /// <summary>
    /// The feature keys the authenticated user holds; empty when nobody is authenticated.
    /// </summary>
    public class LantavoClaimSet
    {
        private readonly HashSet<string> _claims;

        public LantavoClaimSet( params string[] claims )
        {
            _claims = new HashSet<string>( claims ?? Array.Empty<string>() );
        }

        public bool Contains( string feature )
        {
            return _claims.Contains( feature );
        }
    }

    /// <summary>
    /// Enables the registered parts whose features the applied claim set holds.
    /// </summary>
    public interface ILantavoFeatureManager
    {
        void ApplyFeatures( LantavoClaimSet claims );
        void Register<T>( T part ) where T : ILantavoFeaturePart;
        void Unregister<T>( T part ) where T : ILantavoFeaturePart;
    }

    /// <summary>
    /// Keeps the registered parts and sets IsFeatureEnabled on them when a part registers and
    /// whenever a claim set is applied. A part without LantavoFeaturePartAttribute is always
    /// enabled.
    /// </summary>
    public class LantavoFeatureManager : ILantavoFeatureManager
    {
        private readonly List<ILantavoFeaturePart> _parts = new List<ILantavoFeaturePart>();
        private LantavoClaimSet _claims = new LantavoClaimSet();

        public void ApplyFeatures( LantavoClaimSet claims )
        {
            lock( _parts )
            {
                _claims = claims;
                _parts.ForEach( Update );
            }
        }

        public void Register<T>( T part ) where T : ILantavoFeaturePart
        {
            lock( _parts )
            {
                if( !_parts.Contains( part ) )
                {
                    _parts.Add( part );
                }
                Update( part );
            }
        }

        public void Unregister<T>( T part ) where T : ILantavoFeaturePart
        {
            lock( _parts )
            {
                _parts.Remove( part );
            }
        }

        private void Update( ILantavoFeaturePart part )
        {
            var attribute = part.GetType().GetCustomAttribute<LantavoFeaturePartAttribute>( true );
            part.IsFeatureEnabled = attribute == null || attribute.Features.All( _claims.Contains );
        }
    }
}
