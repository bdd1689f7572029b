namespace Rebex.SftpServer.Users
{
	/// <summary>Rule sets of the user validator: one for a new user, one for a change.</summary>
	internal static class RuleSet
	{
		public const string Create = "create";
		public const string Update = "update";
	}
}
