/*
 * Carries the name, IDs, online flag and security key of a sentinel, marked
 * ConstructClass(ConstructType.Output).
 */
using Remoting;
using Seldevel.Controller;
using MagHubShared;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class ClientSentinelInfo : IClientSentinelInfo
	{
		public ClientSentinelInfo()
		{
		}
		
		/// <summary>
		/// Copies the five fields from s one by one. Passing a null s throws, because it is
		/// dereferenced.
		/// </summary>
		public static ClientSentinelInfo FromSentinelInfo(SentinelInfo s)
		{
			return new ClientSentinelInfo { ID = s.ID, IsOnline = s.IsOnline, Name = s.Name, SecurityKey = s.SecurityKey, UniqueID = s.UniqueID };
		}

		#region IClientSentinelInfo implementation

		public string Name { get; set; }

		public long ID { get; set; }

		public string UniqueID { get; set; }

		public bool IsOnline { get; set; }

		public string SecurityKey { get; set; }

		#endregion

        public ClientSentinelInfo Clone()
        {
            // MemberwiseClone makes a shallow copy. All fields are strings, a long or a bool, so
            // changing a property on the clone leaves the original unchanged.
            return (ClientSentinelInfo)MemberwiseClone();
        }
    }
}
