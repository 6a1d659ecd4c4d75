/*
 * Maps string keys to creator delegates, so client types are registered once and then built by
 * key. The dictionary is shared by all callers, and every read or write of it is taken under its
 * own lock. Create looks up the creator and requires a session. It then passes the creator the
 * default value of the creator method's own fourth parameter as the endpoint name, so the endpoint
 * comes from the wrapped method, not from the caller.
 */
namespace Lansaren.WorldModeler.Services.Client
{
    using System.Collections.Generic;
    using System.Reflection;

    public delegate WMServicesClientBase WMServicesClientCreator(IClientSession session, string serviceUrl, WMServicesCallProtocol protocol, string configEndpointName);

    /// <summary>
    /// Creates WM services clients by the key their type was registered under.
    /// </summary>
    public static class WMServicesClientFactory
    {
        private static readonly Dictionary<string, WMServicesClientCreator> m_Creators = new Dictionary<string, WMServicesClientCreator>();

        public static bool IsRegistered(string typeKey)
        {
            lock (m_Creators)
                return m_Creators.ContainsKey(typeKey);
        }

        public static void RegisterType(string typeKey, WMServicesClientCreator creator)
        {
            if (typeKey == null)
                ErrorCode.ThrowException("WM000094");
            if (creator == null)
                ErrorCode.ThrowException("WM000095");
            lock (m_Creators)
            {
                // A key can be registered only once. A second registration goes to WM000096
                // instead of replacing the first.
                if (m_Creators.ContainsKey(typeKey))
                    ErrorCode.ThrowException("WM000096", new object[] { typeKey });
                m_Creators.Add(typeKey, creator);
            }
        }

        /// <summary>
        /// The creator is given the endpoint name that its own method declares as default.
        /// </summary>
        public static WMServicesClientBase Create(string typeKey, IClientSession session, string serviceUrl, WMServicesCallProtocol protocol)
        {
            if (typeKey == null)
                ErrorCode.ThrowException("WM000097");
            WMServicesClientCreator creator;
            lock (m_Creators)
                if (!m_Creators.TryGetValue(typeKey, out creator))
                    ErrorCode.ThrowException("WM000098", new object[] { typeKey });
            if (session == null)
                ErrorCode.ThrowException("WM000025");
            // Reads the target method's declared parameters. If that method has no default for its
            // fourth parameter, or has a non-string default, the endpoint name is null.
            ParameterInfo endpointName = creator.Method.GetParameters()[3];
            return creator(session, serviceUrl, protocol, endpointName.HasDefaultValue ? endpointName.DefaultValue as string : null);
        }
    }
}
