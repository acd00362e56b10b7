using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;

namespace Agilent.Physics
{
    /// <summary>
    /// A singleton that contains a cache of XMLSerializer objects indexed by type.
    /// </summary>
    public class XmlSerializerCache
    {
        private static readonly XmlSerializerCache m_current = new XmlSerializerCache();
        public static XmlSerializerCache Current { get { return m_current; } }

        /// <summary>
        /// Holds one serializer per type. All access to it is under lock on this dictionary.
        /// </summary>
        private Dictionary<Type, XmlSerializer> m_cache = new Dictionary<Type, XmlSerializer>();

        private int m_maxCount = 5; // if XmlSerializer construction fails this number is the max amount of retries it will try before giving up and throwing an exception

        private XmlSerializerCache()
        {       
        }

        /// <summary>
        /// Get an XMLSerializer of the specified type
        /// </summary>
        /// <param name="type">What type of object do you want the XmlSerializer for?</param>
        /// <returns>A new xml serializer if one does not exist of that type, an old one if it does exist</returns>
        public XmlSerializer GetSerializer(Type type)
        {
            LoadIfNecessary(type, null);
            // The entry exists here, because LoadIfNecessary either stores it or throws.
            lock (m_cache)
            {
                return m_cache[type];
            }
        }

        /// <summary>
        /// Get an XMLSerializer of the specified type
        /// </summary>
        /// <param name="type">What type of object do you want the XmlSerializer for, and do you want to override any of the XmlAttributes?</param>
        /// <returns>A new xml serializer if one does not exist of that type, an old one if it does exist</returns>
        public XmlSerializer GetSerializer(Type type, XmlAttributeOverrides overrides)
        {
            // Overrides take effect only when the type is first loaded. Later calls return the
            // cached serializer whatever overrides are passed, and so does the call without
            // overrides.
            LoadIfNecessary(type, overrides);
            lock (m_cache)
            {
                return m_cache[type];
            }
        }

        private void LoadIfNecessary(Type type, XmlAttributeOverrides overrides)
        {
            lock(m_cache)
            {
                if (!m_cache.ContainsKey(type))
                {
                    Exception lastEx = null;
                    // Up to m_maxCount (5) attempts, 10 ms apart, are made while the lock is held.
                    // After the last failure the last exception is thrown.
                    for (int i = 0; i < m_maxCount; i++)
                    {
                        try
                        {
                            if (overrides == null)
                            {
                                m_cache[type] = new XmlSerializer(type);
                            }
                            else
                            {
                                m_cache[type] = new XmlSerializer(type, overrides);                                
                            }
                            
                            return;
                        }
                        catch (Exception ex)
                        {
                            lastEx = ex;
                            if (i == m_maxCount - 1)
                            {
                                throw lastEx;
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                    }
                }
            }
        }

        
    }
}
