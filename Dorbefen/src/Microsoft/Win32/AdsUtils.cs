using System;
using System.Linq;

namespace Microsoft.Win32
{
	/// <summary>
	/// Active Directory Domain Services utility class.
	/// </summary>
	public static class AdsUtils
	{
		/// <summary>
		/// Represents the directory attribute 'canonicalName'.
		/// </summary>
		public const string ATTRIBUTE_CANONICAL_NAME = "canonicalName";

		/// <summary>
		/// Represents the directory attribute 'cn'.
		/// </summary>
		public const string ATTRIBUTE_CN = "cn";

		/// <summary>
		/// Represents the directory attribute 'configurationNamingContext'.
		/// </summary>
		public const string ATTRIBUTE_CONFIGURATION_NAMING_CONTEXT = "configurationNamingContext";

		/// <summary>
		/// Represents the directory attribute 'defaultNamingContext'.
		/// </summary>
		public const string ATTRIBUTE_DEFAULT_NAMING_CONTEXT = "defaultNamingContext";

		/// <summary>
		/// Represents the directory attribute 'description'.
		/// </summary>
		public const string ATTRIBUTE_DESCRIPTION = "description";

		/// <summary>
		/// Represents the directory attribute 'displayName'.
		/// </summary>
		public const string ATTRIBUTE_DISPLAY_NAME = "displayName";

		/// <summary>
		/// Represents the directory attribute 'distinguishedName'.
		/// </summary>
		public const string ATTRIBUTE_DISTINGUISHED_NAME = "distinguishedName";

		/// <summary>
		/// Represents the directory attribute 'dNSHostName'.
		/// </summary>
		public const string ATTRIBUTE_DNS_HOST_NAME = "dnsHostName";

		/// <summary>
		/// Represents the directory attribute 'dnsRoot'.
		/// </summary>
		public const string ATTRIBUTE_DNS_ROOT = "dnsRoot";

		/// <summary>
		/// Represents the directory attribute 'groupType'.
		/// </summary>
		public const string ATTRIBUTE_GROUP_TYPE = "groupType";

		/// <summary>
		/// Represents the directory attribute 'isDeleted'.
		/// </summary>
		public const string ATTRIBUTE_IS_DELETED = "isDeleted";

		/// <summary>
		/// Represents the directory attribute 'lastKnownParent'.
		/// </summary>
		public const string ATTRIBUTE_LAST_KNOWN_PARENT = "lastKnownParent";

		/// <summary>
		/// Represents the directory attribute 'mail'.
		/// </summary>
		public const string ATTRIBUTE_MAIL = "mail";

		/// <summary>
		/// Represents the directory attribute 'managedBy'.
		/// </summary>
		public const string ATTRIBUTE_MANAGED_BY = "managedBy";

		/// <summary>
		/// Represents the directory attribute 'manager'.
		/// </summary>
		public const string ATTRIBUTE_MANAGER = "manager";

		/// <summary>
		/// Represents the directory attribute 'member'.
		/// </summary>
		public const string ATTRIBUTE_MEMBER = "member";

		/// <summary>
		/// Represents the directory attribute 'memberOf'.
		/// </summary>
		public const string ATTRIBUTE_MEMBER_OF = "memberOf";

		/// <summary>
		/// Represents the directory attribute 'msDS-masteredBy'.
		/// </summary>
		public const string ATTRIBUTE_MS_DS_MASTERED_BY = "msDs-masteredBy";

		/// <summary>
		/// Represents the directory attribute 'msDS-NC-Replica-Locations'.
		/// </summary>
		public const string ATTRIBUTE_MS_DS_NC_REPLICA_LOCATIONS = "msDS-NC-Replica-Locations";

		/// <summary>
		/// Represents the directory attribute 'msDS-UserAccountDisabled'.
		/// </summary>
		public const string ATTRIBUTE_MS_DS_USER_ACCOUNT_DISABLED = "msDS-UserAccountDisabled";

		/// <summary>
		/// Represents the directory attribute 'namingContexts'.
		/// </summary>
		public const string ATTRIBUTE_NAMING_CONTEXTS = "namingContexts";

		/// <summary>
		/// Represents the directory attribute 'nCName'.
		/// </summary>
		public const string ATTRIBUTE_NC_NAME = "nCName";

		/// <summary>
		/// Represents the directory attribute 'nETBIOSName'.
		/// </summary>
		public const string ATTRIBUTE_NETBIOS_NAME = "nETBIOSName";

		/// <summary>
		/// Represents the directory attribute 'objectCategory'.
		/// </summary>
		public const string ATTRIBUTE_OBJECT_CATEGORY = "objectCategory";

		/// <summary>
		/// Represents the directory attribute 'objectClass'.
		/// </summary>
		public const string ATTRIBUTE_OBJECT_CLASS = "objectClass";

		/// <summary>
		/// Represents the directory attribute 'objectGUID'.
		/// </summary>
		public const string ATTRIBUTE_OBJECT_GUID = "objectGuid";

		/// <summary>
		/// Represents the directory attribute 'objectSid'.
		/// </summary>
		public const string ATTRIBUTE_OBJECT_SID = "objectSid";

		/// <summary>
		/// Represents the directory attribute 'primaryGroupID'.
		/// </summary>
		public const string ATTRIBUTE_PRIMARY_GROUP_ID = "primaryGroupID";

		/// <summary>
		/// Represents the directory attribute 'primaryGroupToken'.
		/// </summary>
		public const string ATTRIBUTE_PRIMARY_GROUP_TOKEN = "primaryGroupToken";

		/// <summary>
		/// Represents the directory attribute 'sAMAccountName'.
		/// </summary>
		public const string ATTRIBUTE_SAM_ACCOUNT_NAME = "sAMAccountName";

		/// <summary>
		/// Represents the directory attribute 'sAMAccountType'.
		/// </summary>
		public const string ATTRIBUTE_SAM_ACCOUNT_TYPE = "sAMAccountType";

		/// <summary>
		/// Represents the directory attribute 'serverName'.
		/// </summary>
		public const string ATTRIBUTE_SERVER_NAME = "serverName";

		/// <summary>
		/// Represents the directory attribute 'supportedCapabilities'.
		/// </summary>
		public const string ATTRIBUTE_SUPPORTED_CAPABILITIES = "supportedCapabilities";

		/// <summary>
		/// Represents the directory attribute 'supportedControl'.
		/// </summary>
		public const string ATTRIBUTE_SUPPORTED_CONTROL = "supportedControl";

		/// <summary>
		/// Represents the directory attribute 'supportedExtension'.
		/// </summary>
		public const string ATTRIBUTE_SUPPORTED_EXTENSION = "supportedExtension";

		/// <summary>
		/// Represents the directory attribute 'systemFlags'.
		/// </summary>
		public const string ATTRIBUTE_SYSTEM_FLAGS = "systemFlags";

		/// <summary>
		/// Represents the directory attribute 'tokenGroups'.
		/// </summary>
		public const string ATTRIBUTE_TOKEN_GROUPS = "tokenGroups";

		/// <summary>
		/// Represents the directory attribute 'userAccountControl'.
		/// </summary>
		public const string ATTRIBUTE_USER_ACCOUNT_CONTROL = "userAccountControl";

		/// <summary>
		/// Represents the directory attribute 'userPrincipalName'.
		/// </summary>
		public const string ATTRIBUTE_USER_PRINCIPAL_NAME = "userPrincipalName";

		/// <summary>
		/// Represents the directory attribute 'uSNChanged'.
		/// </summary>
		public const string ATTRIBUTE_USN_CHANGED = "uSNChanged";

		/// <summary>
		/// Represents the directory attribute 'uSNCreated'.
		/// </summary>
		public const string ATTRIBUTE_USN_CREATED = "uSNCreated";

		#region 5.1.1.1 LDAP Extended Operation

		/// <summary>
		/// Represents the directory capability 'ACTIVE_DIRECTORY_ADAM_OID'.
		/// </summary>
		/// <remarks>
		/// http://msdn.microsoft.com/en-us/library/cc223371.aspx
		/// </remarks>
		public const string LDAP_CAP_ACTIVE_DIRECTORY_ADAM_OID = "1.2.840.113556.1.4.1851";

		#endregion

		#region 5.1.2 LDAP Capability

		/// <summary>
		/// Represents the directory capability 'ACTIVE_DIRECTORY_OID'.
		/// </summary>
		/// <remarks>
		/// http://msdn.microsoft.com/en-us/library/cc223359.aspx
		/// </remarks>
		public const string LDAP_CAP_ACTIVE_DIRECTORY_OID = "1.2.840.113556.1.4.800";

		#endregion

		#region 3.1.1.3.2.1 LDAP Control Data

		/// <summary>
		/// Represents the directory control 'LDAP_SERVER_NOTIFICATION_OID'.
		/// </summary>
		public const string LDAP_SERVER_NOTIFICATION_OID = "1.2.840.113556.1.4.528";

		#endregion

		#region 5.1.1 Server-Side Control

		/// <summary>
		/// Represents the directory control 'LDAP_SERVER_FAST_BIND_OID'.
		/// </summary>
		/// <remarks>
		/// http://msdn.microsoft.com/en-us/library/cc223363.aspx
		/// </remarks>
		public const string LDAP_SERVER_FAST_BIND_OID = "1.2.840.113556.1.4.1781";

		#endregion

		#region 3.1.1.3.1.1.3.2 INTERSECTION and UNION

		/// <summary>
		/// Represents the matching rule 'LDAP_MATCHING_RULE_BIT_AND'.
		/// </summary>
		public const string LDAP_MATCHING_RULE_BIT_AND = "1.2.840.113556.1.4.803";

		/// <summary>
		/// Represents the matching rule 'LDAP_MATCHING_RULE_BIT_OR'.
		/// </summary>
		public const string LDAP_MATCHING_RULE_BIT_OR = "1.2.840.113556.1.4.804";

		#endregion

		#region 1.3.2 Matching Rule in Chain

		/// <summary>
		/// Represents the matching rule 'LDAP_MATCHING_RULE_IN_CHAIN'.
		/// </summary>
		public const string LDAP_MATCHING_RULE_IN_CHAIN = "1.2.840.113556.1.4.1941";

		#endregion

		/// <summary>
		/// Represents a well-known GUID to the Users container.
		/// </summary>
		public const string GUID_USERS_CONTAINER_W = "a9d1ca15768811d1aded00c04fd8d5cd";

		/// <summary>
		/// Represents a well-known GUID to the Computers container.
		/// </summary>
		public const string GUID_COMPUTERS_CONTAINER_W = "aa312825768811d1aded00c04fd8d5cd";

		/// <summary>
		/// Represents a well-known GUID to the System container.
		/// </summary>
		public const string GUID_SYSTEMS_CONTAINER_W = "ab1d30f3768811d1aded00c04fd8d5cd";

		/// <summary>
		/// Represents a well-known GUID to the Domain Controller container.
		/// </summary>
		public const string GUID_DOMAIN_CONTROLLERS_CONTAINER_W = "a361b2ffffd211d1aa4b00c04fd7d83a";

		/// <summary>
		/// Represents a well-known GUID to the Infrastructure container.
		/// </summary>
		public const string GUID_INFRASTRUCTURE_CONTAINER_W = "2fbac1870ade11d297c400c04fd8d5cd";

		/// <summary>
		/// Represents a well-known GUID to the Deleted Objects container.
		/// </summary>
		public const string GUID_DELETED_OBJECTS_CONTAINER_W = "18e2ea80684f11d2b9aa00c04f79f805";

		/// <summary>
		/// Represents a well-known GUID to the LostAndFound container.
		/// </summary>
		public const string GUID_LOSTANDFOUND_CONTAINER_W = "ab8153b7768811d1aded00c04fd8d5cd";

		/// <summary>
		/// Represents the name for the root DSE.
		/// </summary>
		public const string ENTRY_ROOTDSE = "RootDSE";

		/// <summary>
		/// Represents an expression which evaluates to always true.
		/// </summary>
		public const string FILTER_EXISTS = "(objectClass=*)";

		/// <summary>
		/// Represents the well-known port for LDAP traffic.
		/// </summary>
		public const int LDAP_PROTOCOL_PORT = 389;

		/// <summary>
		/// Represents the well-known port for SSL protected LDAP traffic.
		/// </summary>
		public const int LDAP_PROTOCOL_SSL_PORT = 636;

		/// <summary>
		/// Represents the well-known port for Global Catalog (GC) traffic.
		/// </summary>
		public const int LDAP_PROTOCOL_GC_PORT = 3268;

		/// <summary>
		/// Represents the well-known port for SSL protected Global Catalog (GC) traffic.
		/// </summary>
		public const int LDAP_PROTOCOL_SSL_GC_PORT = 3269;

		/// <summary>
		/// Represents the path-component separator for ADSI.
		/// </summary>
		/// <seealso cref="System.IO.Path.DirectorySeparatorChar"/>
		public const string LDAP_PROTOCOL_PATH_SEPARATOR = "/";

		/// <summary>
		/// Represents the protocol scheme of Lightweight Directory Access Service.
		/// </summary>
		public const string LDAP_PROTOCOL_SCHEME = "LDAP";

		/// <summary>
		/// Represents the version of Lightweight Directory Access Service.
		/// </summary>
		public const int LDAP_PROTOCOL_VERSION = 3;

		/// <summary>
		/// Returns the distinguished naming of the supplied directory object updated with the specified leaf element.
		/// </summary>
		/// <param name="distinguishedName">The distinguished name of the directory object.</param>
		/// <param name="leaf">The new leaf element.</param>
		/// <param name="escape">If true any special characters are escaped otherwise false.</param>
		/// <returns>The distinguished name for the specified directory object.</returns>
		public static string AddLeafElement(string distinguishedName, string leaf, bool escape)
		{
			// Create an instance of a ADsPathname object.
			NativeComInterfaces.IADsPathname pathname = new NativeComInterfaces.PathnameClass();

			// Set the initial active path.
			pathname.Set(distinguishedName, NativeComInterfaces.ADS_SETTYPE_ENUM.ADS_SETTYPE_DN);

			// Set the display type.
			pathname.SetDisplayType(NativeComInterfaces.ADS_DISPLAY_ENUM.ADS_DISPLAY_FULL);

			// Set the escaped mode
			pathname.EscapedMode = escape ?
				NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_ON :
				NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_OFF_EX;

			// Add the leaf element.
			pathname.AddLeafElement(leaf);

			// Return the distinguished name for the active path.
			return pathname.Retrieve(NativeComInterfaces.ADS_FORMAT_ENUM.ADS_FORMAT_X500_DN);
		}

		/// <summary>
		/// Returns a new directory object <see cref="System.Uri"/> based on the base <see cref="System.Uri"/> and the specified distinguished name.
		/// </summary>
		/// <param name="uri">The base <see cref="System.Uri"/> object.</param>
		/// <param name="distinguishedName">The distinguished name of the directory object.</param>
		/// <returns>The <see cref="System.Uri"/> object pointing to the specified directory object.</returns>
		/// <exception cref="ArgumentNullException"/>
		/// <exception cref="ArgumentException"/>
		public static string GetAdsPath(Uri uri, string distinguishedName)
		{
			// Validate arguments.
			if (uri == null) throw new ArgumentNullException("uri");
			// The scheme comparison ignores case, so both "ldap" and "LDAP" pass.
			if (!string.Equals(AdsUtils.LDAP_PROTOCOL_SCHEME, uri.Scheme, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Unsupported protocol scheme.", "uri");

			// Create an instance of a ADsPathname object.
			NativeComInterfaces.IADsPathname pathname = new NativeComInterfaces.PathnameClass();

			// Set the initial active path.
			pathname.Set(distinguishedName, NativeComInterfaces.ADS_SETTYPE_ENUM.ADS_SETTYPE_DN);

			// Set the escaped mode
			pathname.EscapedMode = NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_ON;

			// Get the normalized adspath.
			UriBuilder builder;
			if (uri.IsDefaultPort)
			{
				// This constructor sets no port, so UriBuilder leaves it out of the built string.
				builder = new UriBuilder(AdsUtils.LDAP_PROTOCOL_SCHEME, uri.Host);
				// The DN is escaped before it becomes the URI path, so commas and other special
				// characters in RDN values reach ADSI in escaped form.
				builder.Path = pathname.Retrieve(NativeComInterfaces.ADS_FORMAT_ENUM.ADS_FORMAT_X500_DN);
			}
			else
			{
				builder = new UriBuilder(AdsUtils.LDAP_PROTOCOL_SCHEME, uri.Host,
					uri.Port, pathname.Retrieve(NativeComInterfaces.ADS_FORMAT_ENUM.ADS_FORMAT_X500_DN));
			}

			// Keep the protocol scheme in upper case.
			return AdsUtils.LDAP_PROTOCOL_SCHEME + builder.ToString().Substring(AdsUtils.LDAP_PROTOCOL_SCHEME.Length);
		}

		/// <summary>
		/// Retrieves the canonical name of the specified distinguished name.
		/// </summary>
		/// <param name="distinguishedName">The distinguished name to get the canonical name from.</param>
		/// <param name="escape">If true any special characters are escaped otherwise false.</param>
		/// <returns>The canonical name for the specified directory object.</returns>
		public static string GetCanonicalName(string distinguishedName, bool escape)
		{
			// Create an instance of a ADsPathname object.
			NativeComInterfaces.IADsPathname pathname = new NativeComInterfaces.PathnameClass();

			// Set the initial active path.
			pathname.Set(distinguishedName, NativeComInterfaces.ADS_SETTYPE_ENUM.ADS_SETTYPE_DN);

			// Set the display type.
			// http://msdn.microsoft.com/en-us/library/system.directoryservices.directoryentry.path.aspx
			pathname.SetDisplayType(NativeComInterfaces.ADS_DISPLAY_ENUM.ADS_DISPLAY_FULL);

			// Overwrite the active path.
			pathname.Set(pathname.Retrieve(NativeComInterfaces.ADS_FORMAT_ENUM.ADS_FORMAT_X500_DN), NativeComInterfaces.ADS_SETTYPE_ENUM.ADS_SETTYPE_DN);

			// Set the display type.
			pathname.SetDisplayType(NativeComInterfaces.ADS_DISPLAY_ENUM.ADS_DISPLAY_VALUE_ONLY);

			// Set the escaped mode.
			pathname.EscapedMode = escape ?
				NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_ON :
				NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_OFF_EX;

			// Get the number of elements in the active path.
			int count = pathname.GetNumElements();

			// Initialize new element array.
			string[] elements = new string[count];

			// Copy the elements from the active path to the array (reverse order).
			int upper = count - 1;
			// The elements come back leaf first, so the loop reverses them to put the root first.
			// For "CN=Bob,OU=Sales,DC=corp,DC=com" elements become "com","corp","Sales","Bob",
			// which are joined as "com/corp/Sales/Bob". When the count is 0 the result is an empty
			// string.
			for (int lower = 0; upper >= 0 && lower < count; upper--, lower++)
			{
				// Because the display type is VALUE_ONLY, each element is the value without its
				// "CN=" or "OU=" prefix.
				elements[lower] = pathname.GetElement(upper);
			}

			// Create a canonical name from the elements.
			return string.Join(AdsUtils.LDAP_PROTOCOL_PATH_SEPARATOR, elements);
		}

		/// <summary>
		/// Retrieves the corresponding escaped rdn for any unescaped rdn.
		/// </summary>
		/// <param name="rdn">An unescaped rdn.</param>
		/// <returns>An escaped rdn.</returns>
		public static string GetEscapedRdn(string rdn)
		{
			// Create an instance of a ADsPathname object.
			NativeComInterfaces.IADsPathname pathname = new NativeComInterfaces.PathnameClass();

			// Get an escaped element with the specified rdn value.
			const int index = 0;
			// GetEscapedElement only escapes the given text and ignores the active path, so
			// nothing is set beforehand. The reserved index must be 0.
			return pathname.GetEscapedElement(index, rdn);
		}

		/// <summary>
		/// Retrieve the leaf element of the specified distinguished name.
		/// </summary>
		/// <param name="distinguishedName">The distinguished name.</param>
		/// <param name="escape">If true any special characters are escaped otherwise false.</param>
		/// <returns>The leaf element of the specified distinguished name.</returns>
		public static string GetLeafElement(string distinguishedName, bool escape)
		{
			// Create an instance of a ADsPathname object.
			NativeComInterfaces.IADsPathname pathname = new NativeComInterfaces.PathnameClass();

			// Set the initial active path.
			pathname.Set(distinguishedName, NativeComInterfaces.ADS_SETTYPE_ENUM.ADS_SETTYPE_DN);

			// Set the display type.
			pathname.SetDisplayType(NativeComInterfaces.ADS_DISPLAY_ENUM.ADS_DISPLAY_FULL);

			// Set the escaped mode.
			pathname.EscapedMode = escape ?
				NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_ON :
				NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_OFF_EX;

			// Return the rdn value.
			return pathname.Retrieve(NativeComInterfaces.ADS_FORMAT_ENUM.ADS_FORMAT_LEAF);
		}

		/// <summary>
		/// Retrieve the leaf element value of the specified distinguished name.
		/// </summary>
		/// <param name="distinguishedName">The distinguished name.</param>
		/// <param name="escape">If true any special characters are escaped otherwise false.</param>
		/// <returns>The leaf element value of the specified distinguished name.</returns>
		public static string GetLeafValue(string distinguishedName, bool escape)
		{
			// Create an instance of a ADsPathname object.
			NativeComInterfaces.IADsPathname pathname = new NativeComInterfaces.PathnameClass();

			// Set the initial active path.
			pathname.Set(distinguishedName, NativeComInterfaces.ADS_SETTYPE_ENUM.ADS_SETTYPE_DN);

			// Set the display type.
			pathname.SetDisplayType(NativeComInterfaces.ADS_DISPLAY_ENUM.ADS_DISPLAY_VALUE_ONLY);

			// Set the escaped mode.
			pathname.EscapedMode = escape ?
				NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_ON :
				NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_OFF_EX;

			// Return the rdn value only.
			return pathname.Retrieve(NativeComInterfaces.ADS_FORMAT_ENUM.ADS_FORMAT_LEAF);
		}

		/// <summary>
		/// Retrieves the unescaped name of the parent container of the specified distinguished name.
		/// </summary>
		/// <param name="distinguishedName">The distinguished name of the directory object being operated on.</param>
		/// <returns>The distinguished name of the parent container for the specified directory object.</returns>
		public static string GetParent(string distinguishedName)
		{
			// Create an instance of a ADsPathname object.
			NativeComInterfaces.IADsPathname pathname = new NativeComInterfaces.PathnameClass();

			// Set the initial active path.
			pathname.Set(distinguishedName, NativeComInterfaces.ADS_SETTYPE_ENUM.ADS_SETTYPE_DN);

			// Set the display type.
			pathname.SetDisplayType(NativeComInterfaces.ADS_DISPLAY_ENUM.ADS_DISPLAY_FULL);

			// Set the escaped mode.
			pathname.EscapedMode = NativeComInterfaces.ADS_ESCAPE_MODE_ENUM.ADS_ESCAPEMODE_ON;

			// Return the parent of the active path.
			return pathname.Retrieve(NativeComInterfaces.ADS_FORMAT_ENUM.ADS_FORMAT_X500_PARENT);
		}
	}
}
