using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Messaging;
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

		builder.Services.AddSingleton<IMessenger>(WeakReferenceMessenger.Default);
		builder.Services.AddTransient<PageLivestream>();
		builder.Services.AddTransient<PageCaiDat>();

		return builder.Build();
	}
}
