/*
 * Builds the MAUI app by registering App, the community toolkit, the default weak-reference
 * messenger as the IMessenger singleton and two pages as transient services.
 * OpenFacebookProfileMessage is wired to open the nick's profile link through mdlGlobals.MoLink.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Messaging;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages;

namespace FacebookLivePrinter;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit();

		// This is the same Default instance the handler below registers on, so messages sent
		// through the injected IMessenger reach it. The IsRegistered check keeps a second
		// CreateMauiApp call from registering the same recipient twice, which the messenger would
		// reject.
		builder.Services.AddSingleton<IMessenger>(WeakReferenceMessenger.Default);
		// The customer form asks for a nick's Facebook profile; the platform part opens it.
		if (!WeakReferenceMessenger.Default.IsRegistered<OpenFacebookProfileMessage>(typeof(MauiProgram)))
			WeakReferenceMessenger.Default.Register<OpenFacebookProfileMessage>(typeof(MauiProgram), (_, m) => mdlGlobals.MoLink("https://facebook.com/" + m.Nick));
		// Transient, so each resolve builds a new page.
		builder.Services.AddTransient<PageLivestream>();
		builder.Services.AddTransient<PageCaiDat>();

		return builder.Build();
	}
}
