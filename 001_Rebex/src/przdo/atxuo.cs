using System.Net;
using System.Net.Sockets;
using Rebex;
using Rebex.BuruSftp.BuruPostInstaller;
using Rebex.SftpServer.Users;
using Rebex.Security.Cryptography;
using Serilog;

namespace przdo;

public sealed class atxuo
{
	private CheckIpAddress addressFilter;

	private uqnec sessionRegistry;

	private oppdv authenticator;

	private wvgic tunnelPolicy;

	public atxuo(CheckIpAddress filter, uqnec registry, oppdv auth, wvgic policy)
	{
		addressFilter = filter;
		sessionRegistry = registry;
		authenticator = auth;
		tunnelPolicy = policy;
	}

	public void xnljt(object _, vlzcy e)
	{
		// A session with no stored credentials gets an empty one, so the rest of the method never
		// reads null.
		tzetn credentials = (tzetn)e.zqpjh.xzkkx ?? new tzetn(default(CredentialType), null);
		zqvwy context = zqvwy.rxtqq(e);
		ILogger ilogger = new BoundTemplateLogger(Log.Logger, global::m.ae(13319), new object[1] { e.zqpjh.rnzss });
		kincm request = new kincm(e.rpjsh, e.ikjbv, credentials.cvljf);
		nakhw result = authenticator.qjofl(ilogger, request, context);
		// Keeps any object the session already holds and takes the one from the result only when
		// none is stored yet.
		credentials = new tzetn(result.witjr, credentials.voyak ?? result.uejne);
		switch (result.leqlo)
		{
		case gsmys.ijqvb:
			// The access token is required for this outcome, so its absence throws instead of
			// accepting without a token.
			if (result.zmara == null)
			{
				throw new InvalidOperationException("Access token is undefined.");
			}
			nhvoc token = nhvoc.npvwy(result.zmara, credentials.voyak);
			e.zvssa(token, credentials);
			return;
		case gsmys.pxsdh:
			e.xhugh(credentials);
			return;
		case gsmys.npmrp:
		case gsmys.vzjyj:
		case gsmys.eutk:
			e.ppbrg();
			return;
		case gsmys.hxrpy:
			e.qysjv = global::m.ae(13382);
			e.ppbrg();
			return;
		case gsmys.oezgc:
			e.qysjv = global::m.ae(13490);
			// Unlike the other outcomes, this one breaks and is rejected after the switch, with
			// its message already set.
			break;
		default:
			throw jsbob.monui(new NotSupportedException());
		}
		e.ppbrg();
	}

	public void jgsku(object _, igmll e)
	{
		string message = global::m.ae(13457);
		IPAddress address = e.kfvxw;
		Log.Debug(message, address);
		// The client is refused only when the filter returns false; otherwise the event is left
		// unchanged.
		bool flag = !addressFilter(e.kfvxw);
		if (flag)
		{
			Log.Information(global::m.ae(13548), e.kfvxw);
			e.toqsr = false;
		}
	}

	public void cpyel(object _, gtnhu e)
	{
		bool flag = qmgtf.nazjf(e.kzavg);
		if (flag)
		{
			// One check decides if the error is logged, and the other picks between an error with
			// its exception and a warning with only the message.
			if (!qmgtf.vzyzu(e.kzavg))
			{
				Log.Error(e.kzavg, global::m.ae(14185), e.srvgw?.iehuc, e.rkmfr, e.srvgw?.jdrao);
			}
			else
			{
				Log.Warning(global::m.ae(14134), e.kzavg?.Message, e.srvgw?.iehuc, e.rkmfr, e.srvgw?.jdrao);
			}
		}
	}

	public void mefnt(object _, ovmcz e)
	{
		string message = global::m.ae(14244);
		string name = e.vibpb.iehuc;
		int id = e.vibpb.rnzss;
		Log.Debug(message, name, id);
		(e.vibpb.xzkkx as tzetn)?.voyak?.Dispose();
		if (e.vibpb.scwif is IDisposable disposable)
		{
			disposable.Dispose();
		}
		sessionRegistry.deiff(e.vibpb);
	}

	public void flzli(object _, scmlj e)
	{
		string message = global::m.ae(14319);
		object[] args = new object[4]
		{
			e.vzbye.rnzss,
			e.jeuaw,
			e.swwts,
			e.tlihn
		};
		Log.Information(message, args);
		// Casting this value to the token type throws when the session holds something else, so
		// the request is neither accepted nor rejected.
		if (tunnelPolicy.gjgve(e.tlihn, e.jeuaw, e.swwts, ((nhvoc)e.ishaa).vjvgn))
		{
			e.rfhpd();
		}
		else
		{
			e.plrcq();
		}
	}
}
