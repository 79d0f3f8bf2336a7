/*
 * Starts the material library panel on its own in one window. The library file, thumbnail folder
 * and resource folder named in App.config are combined under PathUtils.UserDataPath and passed
 * with the resource server to MaterialService.Current, and the shared services go into
 * ServiceLocatorExtensions.Provider. Both are set before MaterialMainView is created. The panel's
 * AddFileToMain_Token and AddMaterial messages are routed to TimeLineStandIn. F1 sends
 * ReShowGuide, and the guide restarts after the first render until its completed flag is stored in
 * UserConfig.json.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Input;
using FFMpegCore;
using Microsoft.Extensions.DependencyInjection;
using MovieMaker.AutoTaskService;
using MovieMaker.AutoTaskService.Interfaces;
using MovieMaker.Bll;
using MovieMaker.Common.Utls;
using MovieMaker.Config;
using MovieMaker.Config.ITF;
using MovieMaker.DependencyInjection;
using MovieMaker.GAService.ITF;
using MovieMaker.GuideService.Interfaces;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.MaterialModule;
using MovieMaker.Models;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Stubs;
using MovieMaker.UICommon;
using MovieMaker.UICommon.Dialog;
using GalaSoft.MvvmLight.Messaging;

namespace MovieMaker.MaterialHost
{
    /// <summary>
    /// The editor's part around the material library: the services, the back end's folders and
    /// server from App.config, one window with the panel (F1 shows the guide again), and the
    /// timeline's stand-in.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var settings = ConfigurationManager.AppSettings;
            var logger = new FileLog(PathUtils.LogPath);
            // GlobalFFOptions is process-wide, so every later FFMpegCore call looks for its
            // binaries in the ffmpeg_folder setting.
            GlobalFFOptions.Configure(new FFOptions { BinaryFolder = settings["ffmpeg_folder"] });
            // The MaterialService constructor reads the library file at once, so the library is in
            // memory before the window exists.
            MaterialService.Current = new MaterialService(logger,
                Path.Combine(PathUtils.UserDataPath, settings["library_file"]),
                Path.Combine(PathUtils.UserDataPath, settings["thumb_folder"]),
                Path.Combine(PathUtils.UserDataPath, settings["resource_folder"]),
                settings["resource_server"]);

            var userConfig = new UserConfig(Path.Combine(PathUtils.UserDataPath, "UserConfig.json"));
            // One GuideViewService is registered twice below, as IGuideService and as its own
            // type, so both lookups return this object, the one the ContentRendered handler
            // restarts.
            var guideService = new GuideViewService(userConfig);
            ServiceLocatorExtensions.Provider = new ServiceCollection()
                .AddSingleton<ILog>(logger)
                .AddSingleton<IUserConfig>(userConfig)
                .AddSingleton<IDialogService, DialogService>()
                .AddSingleton<IFileOpration, FileOpration>()
                .AddSingleton<IAutoTaskJobService, AutoTaskJobService>()
                .AddSingleton<IGuideService>(guideService)
                .AddSingleton(guideService)
                .AddSingleton<IGAService, GAServiceStandIn>()
                .AddSingleton<IUserOperateData, UserOperateDataStandIn>()
                .BuildServiceProvider();

            // What the panel adds to the timeline is counted there and reported back.
            Messenger.Default.Register<List<MaterialModel>>(this, MessageTokenType.AddFileToMain_Token, TimeLineStandIn.AddFileToMain);
            // Unlike AddFileToMain, this route only raises AddMaterial events and sends no success
            // IDs or track items.
            Messenger.Default.Register<List<MaterialModel>>(this, MessageTokenType.AddMaterial, TimeLineStandIn.RaiseAddMaterial);

            MainWindow = new Window { Title = "Material Library", Width = 960, Height = 640, Content = new MaterialMainView() };
            // The editor's "show the guide again" command.
            MainWindow.PreviewKeyDown += (s, args) =>
            {
                // PreviewKeyDown tunnels from the window down, so F1 is seen even when a focused
                // control inside the panel would handle the key itself.
                if (args.Key == Key.F1)
                {
                    // The payload is null; the token alone carries the request.
                    Messenger.Default.Send<object>(null, MessageTokenType.ReShowGuide);
                }
            };
            if (!userConfig.Get<bool>(GuideViewService.CompletedKey))
            {
                // The restart waits for ContentRendered so the panel is drawn before the guide is
                // laid over it.
                MainWindow.ContentRendered += (s, args) => guideService.ReStart();
            }
            MainWindow.Show();
        }
    }
}
