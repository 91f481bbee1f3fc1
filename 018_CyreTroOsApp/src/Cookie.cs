/*
 * Describes a cookie by name, domain and path, with the Secure and HttpOnly flags false in the
 * base class. Each subclass overrides one flag to true. CookieSecureAndHttpOnly inherits Secure
 * from CookieSecure and overrides HttpOnly, so it reports both flags as true.
 */
namespace CyreTro.Os.App
{
	public class Cookie : ICookie
	{
		private string iName;
		private string iDomain;
		private string iPath;

		public Cookie(string aName, string aDomain, string aPath)
		{
			iName = aName;
			iDomain = aDomain;
			iPath = aPath;
		}

		public string Name { get { return iName; } }
		public string Domain { get { return iDomain; } }
		public string Path { get { return iPath; } }
		/// <summary>
		/// Virtual so subclasses can turn the flag on without storing it.
		/// </summary>
		public virtual bool Secure { get { return false; } }
		public virtual bool HttpOnly { get { return false; } }
	}

	public class CookieSecure : Cookie
	{
		public CookieSecure(string aName, string aDomain, string aPath)
			: base(aName, aDomain, aPath)
		{
		}

		public override bool Secure { get { return true; } }
	}

	public class CookieHttpOnly : Cookie
	{
		public CookieHttpOnly(string aName, string aDomain, string aPath)
			: base(aName, aDomain, aPath)
		{
		}

		public override bool HttpOnly { get { return true; } }
	}

	public class CookieSecureAndHttpOnly : CookieSecure
	{
		public CookieSecureAndHttpOnly(string aName, string aDomain, string aPath)
			: base(aName, aDomain, aPath)
		{
		}

		public override bool HttpOnly { get { return true; } }
	}
}
