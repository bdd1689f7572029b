using System;

namespace Rebex.SftpServer.Users
{
	internal partial class LiteDBUserStore
	{
		/// <summary>Logs an error and hands the exception back to be thrown: <c>throw Log.Error(new X(...), template, values)</c>.</summary>
		private static class Log
		{
			public static T Error<T>(T exception, string messageTemplate, params object[] propertyValues) where T : Exception
			{
				Serilog.Log.Error(exception, messageTemplate, propertyValues);
				return exception;
			}
		}
	}
}
