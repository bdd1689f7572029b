using System;
using System.Linq;
using FluentValidation;
using Rebex.SftpServer.Cli;
using Rebex.SftpServer.Config.RuntimeConfig;
using Rebex.SftpServer.Config.YamlConfig;
using Rebex.SftpServer.Users;
using Serilog;
using Serilog.Events;
using Log = Serilog.Log;

namespace Rebex.SftpServer.ConsoleApp
{
	public static class Program
	{
		private static readonly Type[] SupportedVerbs = { typeof(UserAddCliOptions), typeof(UserUpdateCliOptions) };

		public static int Main(string[] args)
		{
			Log.Logger = new LoggerConfiguration()
				.MinimumLevel.Is(VerbParser.IsVerbose(args) ? LogEventLevel.Debug : LogEventLevel.Information)
				.WriteTo.Console(restrictedToMinimumLevel: VerbParser.IsVerbose(args) ? LogEventLevel.Verbose : LogEventLevel.Warning)
				.CreateLogger();
			try
			{
				PluginRegistration.RegisterPlugins();
				var verb = VerbParser.Parse<VerbOptionsBase>(SupportedVerbs, args, "burusftp");
				switch (verb)
				{
					case UserAddCliOptions add:
						return AddUser(add);
					case UserUpdateCliOptions update:
						return UpdateUser(update);
					default:
						return args.Length == 0 || args.Any(a => a.Trim('-').Equals("help", StringComparison.OrdinalIgnoreCase)) ? 0 : 1;
				}
			}
			catch (ValidationException ex)
			{
				foreach (var error in ex.Errors)
					Console.Error.WriteLine(error.ErrorMessage);
				return 1;
			}
			catch (Exception ex)
			{
				Log.Fatal(ex, "The server program failed.");
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
			finally
			{
				Log.CloseAndFlush();
			}
		}

		/// <summary>The users as the configuration sets them up; the defaults while the file is missing or broken.</summary>
		private static UserManager OpenUsers(LiteDBUserStore store)
		{
			var config = new YamlConfigurationRepository().Configuration.Config ?? new ServerConfigurationYaml().ToConfiguration();
			return new UserManager(() => new OnSaveValidator(config.Users), config.Users, store);
		}

		private static int AddUser(UserAddCliOptions options)
		{
			using var store = new LiteDBUserStore(AppPaths.UserDatabaseFileName);
			var users = OpenUsers(store);
			var user = new User(options.Name);
			users.SetUserPassword(user, options.Password);
			users.Add(user);
			Console.WriteLine($"User '{user.Username}' was added.");
			return 0;
		}

		private static int UpdateUser(UserUpdateCliOptions options)
		{
			using var store = new LiteDBUserStore(AppPaths.UserDatabaseFileName);
			var users = OpenUsers(store);
			if (options.Name == null || !users.TryGet(options.Name, out var user))
			{
				Console.Error.WriteLine($"User '{options.Name}' does not exist.");
				return 1;
			}
			if (options.WebAdmin == Switch.Enable && !user.Roles.Contains(Roles.WebAdmin))
				user.Roles.Add(Roles.WebAdmin);
			else if (options.WebAdmin == Switch.Disable)
				user.Roles.Remove(Roles.WebAdmin);
			users.Update(user);
			Console.WriteLine($"User '{user.Username}' was updated.");
			return 0;
		}
	}
}
