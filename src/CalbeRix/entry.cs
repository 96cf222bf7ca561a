/*
 * Installs or uninstalls the launcher, either without a window from command-line switches or
 * through a setup window loaded from XAML. Main chooses the mode from its arguments: a silent
 * install, self-test modes that write a result file, a handoff where the installed uninstaller
 * copies itself to a temp folder, the --remove pass run by that copy, rendering a preview to PNG,
 * or the interactive window. SetupWindow takes its view and icon from embedded resources and finds
 * controls by name. It runs Engine.Install or Engine.Uninstall on a worker thread and sends
 * progress back through the dispatcher. Its busy and finished flags decide what the primary button
 * does and whether the window may close.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Threading.Tasks;
namespace CalbeRix {
 public static class Entry {
  [STAThread] public static int Main(string[] args) {
   // Matched at any position, so "--remove dir --silent pid" also counts as silent.
   var silent=Array.IndexOf(args,"--silent")>=0;
   // These modes report failures by writing the exception next to their output file instead of
   // showing a dialog.
   var diagnostic=args.Length>0&&(args[0]=="--verify"||args[0]=="--test-install"||args[0].StartsWith("--preview"));
   try {
    // Only the exact single argument "--silent" installs. Other argument counts containing
    // --silent fall through to the branches below.
    if(args.Length==1&&args[0]=="--silent"){Engine.Install(new InstallOptions{Directory=Engine.InstalledPath,Desktop=false,UseBundledVersion=true},delegate{});return 0;}
    if(args.Length>0&&args[0]=="--verify"){Engine.VerifyPayload();File.WriteAllText(args[1],"Payload and WebView2 checksums passed");return 0;}
    // The self-test installs, checks the extracted launcher hash against the marker, installs
    // again over the same folder, and checks the shortcut. It then adds a file the installer does
    // not own, uninstalls, and requires that file to survive while the launcher is gone.
    if(args.Length>0&&args[0]=="--test-install"){
     var o=new InstallOptions{Directory=args[1],Integrate=false,UseBundledVersion=true};Engine.Install(o,delegate{});
     if(Engine.Hash(Path.Combine(args[1],"Ralmeto-launcher.exe"))!=Engine.ReadMarker(args[1]).LauncherHash)throw new Exception("Extraction checksum failed");
     // keep-me.txt is written after both installs, so Uninstall must leave files it did not place.
     Engine.Install(o,delegate{});Engine.VerifyShortcut(args[1]);File.WriteAllText(Path.Combine(args[1],"keep-me.txt"),"User file");
     Engine.Uninstall(args[1],false,false,delegate{});
     if(!File.Exists(Path.Combine(args[1],"keep-me.txt"))||File.Exists(Path.Combine(args[1],"Ralmeto-launcher.exe")))throw new Exception("Uninstall ownership check failed");
     File.WriteAllText(args[2],"Install, update, hash verification and non-destructive uninstall passed");return 0;
    }
    // Preview uninstall stages set remove to the default per-user path, so the window opens in
    // uninstall mode.
    string remove=null; if(args.Length>0&&args[0].StartsWith("--preview-uninstall"))remove=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Programs","Ralmeto");
    if(args.Length>0&&args[0]=="--uninstall"){
     // The install folder is the folder this executable runs from.
     var installDir=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
     // Called for its effect; the returned marker is not used here.
     Engine.ReadMarker(installDir);
     // A running executable locks its own file. Copying it into a fresh folder such as
     // "Ralmeto-uninstall-" plus 32 hex digits lets the install folder be removed while the helper
     // runs.
     var temp=Path.Combine(Path.GetTempPath(),"Ralmeto-uninstall-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(temp);
     var helper=Path.Combine(temp,"Ralmeto-Uninstall.exe");File.Copy(Assembly.GetExecutingAssembly().Location,helper);
     // The helper gets --remove "dir", plus " --silent <pid>" when silent, which makes four
     // arguments. This process returns at once.
     Process.Start(new ProcessStartInfo(helper,"--remove \""+installDir+"\""+(silent?" --silent "+Process.GetCurrentProcess().Id:""))
      {UseShellExecute=false});return 0;
    }
    // Accepts two arguments (interactive removal) or four with --silent. The helper's own hash
    // must equal the UninstallerHash stored in the marker, or removal stops.
    if(args.Length==2||(silent&&args.Length==4)){if(args[0]=="--remove"){remove=Engine.Normalize(args[1]);var m=Engine.ReadMarker(remove);if(m.UninstallerHash!=Engine.Hash(Assembly.GetExecutingAssembly().Location))throw new IOException(SetupLanguage.T("Версия программы удаления не совпадает с установленной."));
     // Waits up to 5000 ms for the launching process to exit. ArgumentException from
     // GetProcessById means it has already exited, so removal proceeds.
     if(silent){var pid=int.Parse(args[3]);try{using(var p=Process.GetProcessById(pid))if(!p.WaitForExit(5000))throw new IOException("The uninstaller is still running.");}catch(ArgumentException){}
      // A non-silent --remove falls through with remove set, so the window opens in uninstall
      // mode.
      Engine.Uninstall(remove,true,false,delegate{});return 0;}}}
    var app=new Application();var setup=new SetupWindow(remove);
    // Preview stages render one frame to a file instead of starting the message loop.
    if(args.Length>0&&args[0].StartsWith("--preview")){setup.RenderPreview(args[1],args[0]);return 0;}
    app.Run(setup.Window);return 0;
   } catch(Exception exception) {
    // A failure is written to the last argument plus ".error", but only when a second argument
    // exists.
    if(diagnostic){if(args.Length>1)File.WriteAllText(args[args.Length-1]+".error",exception.ToString());}
    else if(silent){try{File.WriteAllText(Path.Combine(Path.GetTempPath(),"CalbeRix.error.log"),exception.Message);}catch(IOException){}catch(UnauthorizedAccessException){}}
    else MessageBox.Show(exception.Message,"Ralmeto",MessageBoxButton.OK,MessageBoxImage.Error);
    // Every failure path exits with 1.
    return 1; }
  }
 }
 /// <summary>
 /// Wraps the loaded window. A non-null remove switches it to uninstall mode for that directory.
 /// </summary>
 public sealed class SetupWindow {
  public readonly Window Window;
  /// <summary>
  /// busy is true while the worker task runs. finished is set after success. installed holds the
  /// target the launch step uses.
  /// </summary>
  readonly string remove; bool busy, finished; string installed;
  public SetupWindow(string uninstall) {remove=uninstall;
   // Named controls in this XAML are resolved later through Get.
   using(var s=Engine.Resource("view"))Window=(Window)System.Windows.Markup.XamlReader.Load(s);
   SetupLanguage.Apply(Window);ApplyWindowChrome(Engine.IsWindows11);
   // OnLoad reads the whole stream during EndInit, so the stream can be disposed afterwards.
   // Freeze makes the image immutable.
   using(var s=Engine.Resource("image")){var i=new BitmapImage();i.BeginInit();i.CacheOption=BitmapCacheOption.OnLoad;i.StreamSource=s;i.EndInit();i.Freeze();Window.Icon=i;}
   Get<TextBox>("InstallPath").Text=remove??Engine.DefaultPath;
   Get<TextBlock>("WebViewStatus").Text=Engine.HasWebView()?SetupLanguage.T("Уже установлен"):SetupLanguage.T("Установим сами");
   // Ignored while busy. The Closing handler below also cancels Alt+F4 and other closes during
   // work.
   Get<Button>("CloseButton").Click+=delegate{if(!busy)Window.Close();};
   // Lets the user move the borderless window by its drag region.
   Get<FrameworkElement>("DragRegion").MouseLeftButtonDown+=delegate(object sender,MouseButtonEventArgs e){if(e.ButtonState==MouseButtonState.Pressed)Window.DragMove();};
   // For example, choosing "D:\Games" gives "D:\Games\Ralmeto". A folder already named Ralmeto,
   // in any case, is kept as chosen.
   Get<Button>("BrowseButton").Click+=delegate{using(var d=new System.Windows.Forms.FolderBrowserDialog()){d.Description=SetupLanguage.T("Папка для Ralmeto");d.SelectedPath=Get<TextBox>("InstallPath").Text;if(d.ShowDialog()==System.Windows.Forms.DialogResult.OK){var p=d.SelectedPath;if(!string.Equals(Path.GetFileName(p),"Ralmeto",StringComparison.OrdinalIgnoreCase))p=Path.Combine(p,"Ralmeto");Get<TextBox>("InstallPath").Text=p;}}};
   Get<Button>("PrimaryButton").Click+=Install;Window.Closing+=delegate(object sender,System.ComponentModel.CancelEventArgs e){e.Cancel=busy;};
   Window.Loaded+=delegate{Entrance();AnimateSpinner();};
   // Uninstall mode hides the path picker and shows the data option. The height goes from 390 to
   // 465 while the data checkbox is checked, to fit the detail text.
   if(remove!=null){Get<TextBlock>("WelcomeTitle").Text=SetupLanguage.T("Удаление Ralmeto");Get<TextBlock>("WelcomeSubtitle").Text=SetupLanguage.T("Лаунчер можно установить снова в любой момент.");Get<StackPanel>("InstallPathSection").Visibility=Visibility.Collapsed;
    Get<StackPanel>("RemoveDataSection").Visibility=Visibility.Visible;Get<TextBlock>("FooterNote").Text=SetupLanguage.T("Minecraft и личные данные сохранятся");Get<Button>("PrimaryButton").Content=SetupLanguage.T("Удалить");
    Get<TextBlock>("RemoveDataDetail").Text=SetupLanguage.T("Удалятся миры, моды, аккаунты, настройки и файлы игры из папок данных Ralmeto и выбранной папки Minecraft.");
    var removeUserData=Get<CheckBox>("RemoveUserData");
    removeUserData.Checked+=delegate{Get<TextBlock>("RemoveDataDetail").Visibility=Visibility.Visible;Get<TextBlock>("FooterNote").Text=SetupLanguage.T("Minecraft и личные данные будут удалены");Window.Height=465;};
    removeUserData.Unchecked+=delegate{Get<TextBlock>("RemoveDataDetail").Visibility=Visibility.Collapsed;Get<TextBlock>("FooterNote").Text=SetupLanguage.T("Minecraft и личные данные сохранятся");Window.Height=390;};
    Window.Height=390;}
  }
  /// <summary>
  /// A name absent from the view yields null. A control of another type throws
  /// InvalidCastException.
  /// </summary>
  T Get<T>(string name) where T:class {return (T)Window.FindName(name);}
  /// <summary>
  /// 16-unit corners when rounded (Windows 11 chrome), square otherwise.
  /// </summary>
  void ApplyWindowChrome(bool rounded) {Get<System.Windows.Controls.Border>("Outer").CornerRadius=new CornerRadius(rounded?16:0);}
  void Entrance() {
   // Honors the system setting that turns off client-area animations.
   if(!SystemParameters.ClientAreaAnimation)return;
   // Fades in and slides up 12 units. It is called again on each panel switch.
   Get<Grid>("ContentHost").BeginAnimation(UIElement.OpacityProperty,new DoubleAnimation(0,1,TimeSpan.FromMilliseconds(300)));
   ((TranslateTransform)Get<Grid>("ContentHost").RenderTransform).BeginAnimation(TranslateTransform.YProperty,new DoubleAnimation(12,0,TimeSpan.FromMilliseconds(350)){EasingFunction=new CubicEase{EasingMode=EasingMode.EaseOut}});
  }
  void AnimateSpinner() {
   if(!SystemParameters.ClientAreaAnimation)return;
   ((RotateTransform)Get<System.Windows.Shapes.Path>("Spinner").RenderTransform).BeginAnimation(RotateTransform.AngleProperty,new DoubleAnimation(0,360,TimeSpan.FromSeconds(1.4)){RepeatBehavior=RepeatBehavior.Forever});
  }
  /// <summary>
  /// Safe to call from the worker thread because the update is queued on the UI dispatcher. For
  /// example, a 400-wide track at 72 gives 288. Percent is capped at 100, and a track not yet laid
  /// out counts as width 1.
  /// </summary>
  void Progress(int percent,string detail) {
   Window.Dispatcher.BeginInvoke(new Action(delegate{
    Get<TextBlock>("ProgressDetail").Text=detail;Get<TextBlock>("ProgressPercent").Text=percent+"%";
    double width=Math.Max(1,Get<Grid>("ProgressTrack").ActualWidth)*Math.Min(100,percent)/100;
    Get<Border>("ProgressFill").BeginAnimation(FrameworkElement.WidthProperty,new DoubleAnimation(width,TimeSpan.FromMilliseconds(240)){EasingFunction=new CubicEase{EasingMode=EasingMode.EaseOut}});
   }));
  }
  /// <summary>
  /// One handler for both phases. After success it closes, optionally launching first. Otherwise it
  /// starts the install or uninstall.
  /// </summary>
  async void Install(object sender,RoutedEventArgs args) {
   if(busy)return;
   // Launch runs only in install mode with the box checked. A failure shows its message and leaves
   // the window open.
   if(finished){if(remove==null&&Get<CheckBox>("LaunchAfter").IsChecked==true){
     try{Process.Start(new ProcessStartInfo(Path.Combine(installed,"Ralmeto-launcher.exe")){WorkingDirectory=installed,UseShellExecute=true});}
     catch(Exception exception){Get<TextBlock>("FinishDetail").Text=exception.Message;return;}
    }
    Window.Close();return;}
   bool removeData=remove!=null&&Get<CheckBox>("RemoveUserData").IsChecked==true;
   // The confirmation lists every data folder to be removed. Declining returns before busy is set.
   if(removeData){
    try{
     var details=string.Join("\n",Engine.UserDataTargets().ToArray());
     if(MessageBox.Show(Window,SetupLanguage.T("Будут безвозвратно удалены Minecraft, миры, моды, аккаунты и настройки из этих папок:")+"\n\n"+details+"\n\n"+SetupLanguage.T("Продолжить?"),SetupLanguage.T("Удалить все данные Ralmeto"),MessageBoxButton.YesNo,MessageBoxImage.Warning)!=MessageBoxResult.Yes)return;
    }catch(Exception exception){Get<TextBlock>("ErrorText").Text=exception.Message;return;}
   }
   // An invalid path is shown inline and nothing starts.
   string target;try{target=remove==null?Engine.Normalize(Get<TextBox>("InstallPath").Text):remove;}catch(Exception exception){Get<TextBlock>("ErrorText").Text=exception.Message;return;}
   busy=true;Get<Button>("CloseButton").IsEnabled=false;Get<Button>("PrimaryButton").IsEnabled=false;Get<Button>("PrimaryButton").Content=SetupLanguage.T("Подождите");
   Get<StackPanel>("WelcomePanel").Visibility=Visibility.Collapsed;Get<StackPanel>("ProgressPanel").Visibility=Visibility.Visible;
   Get<TextBlock>("ProgressTitle").Text=remove==null?SetupLanguage.T("Устанавливаем Ralmeto"):SetupLanguage.T("Удаляем Ralmeto");Entrance();
   // Read on the UI thread because the worker task cannot touch WPF controls.
   bool desktop=Get<CheckBox>("DesktopShortcut").IsChecked==true;
   // Progress is the Engine callback. The 280 ms delay lets the last 240 ms bar animation finish
   // before the panel switch. On failure, the catch restores the welcome panel with the error and
   // the original button label, and finally re-enables both buttons.
   try{await Task.Run(delegate{if(remove==null){var options=new InstallOptions{Directory=target,Desktop=desktop};Engine.Install(options,Progress);}
    else Engine.Uninstall(remove,true,removeData,Progress);});await Task.Delay(280);installed=target;finished=true;Get<StackPanel>("ProgressPanel").Visibility=Visibility.Collapsed;Get<StackPanel>("FinishPanel").Visibility=Visibility.Visible;
    Get<Button>("PrimaryButton").Content=remove==null?SetupLanguage.T("Готово"):SetupLanguage.T("Закрыть");Get<TextBlock>("FooterNote").Text=remove==null?SetupLanguage.T("Увидимся в игре"):(removeData?SetupLanguage.T("Minecraft и выбранные данные удалены"):SetupLanguage.T("Миры и профили сохранены"));
    if(remove!=null){Get<TextBlock>("FinishTitle").Text=removeData?SetupLanguage.T("Данные удалены"):SetupLanguage.T("До встречи");
     Get<TextBlock>("FinishDetail").Text=removeData?SetupLanguage.T("Ralmeto, Minecraft и все выбранные данные удалены."):SetupLanguage.T("Ralmeto удалён. Minecraft и профили сохранены.");
     Get<CheckBox>("LaunchAfter").Visibility=Visibility.Collapsed;}
    Entrance();
   }catch(Exception exception){Get<StackPanel>("ProgressPanel").Visibility=Visibility.Collapsed;Get<StackPanel>("WelcomePanel").Visibility=Visibility.Visible;Get<TextBlock>("ErrorText").Text=exception.Message;Get<Button>("PrimaryButton").Content=remove==null?SetupLanguage.T("Установить"):SetupLanguage.T("Удалить");Entrance();}
   finally{busy=false;Get<Button>("CloseButton").IsEnabled=true;Get<Button>("PrimaryButton").IsEnabled=true;}
  }
  /// <summary>
  /// Puts the unshown window into the given stage, lays it out by hand and saves a PNG.
  /// </summary>
  public void RenderPreview(string path,string stage) {
   if(stage=="--preview-win10")ApplyWindowChrome(false);
   if(stage.StartsWith("--preview-uninstall")){Window.Height=stage=="--preview-uninstall-data"?465:390;if(stage=="--preview-uninstall-data")Get<CheckBox>("RemoveUserData").IsChecked=true;}
   if(stage=="--preview-progress"){Get<StackPanel>("WelcomePanel").Visibility=Visibility.Collapsed;Get<StackPanel>("ProgressPanel").Visibility=Visibility.Visible;Get<TextBlock>("ProgressDetail").Text=SetupLanguage.T("Распаковываем лаунчер");Get<TextBlock>("ProgressPercent").Text="72%";
    Get<Button>("PrimaryButton").Content=SetupLanguage.T("Подождите");Get<Button>("PrimaryButton").IsEnabled=false;Get<Button>("CloseButton").IsEnabled=false;}
   if(stage=="--preview-finish"){Get<StackPanel>("WelcomePanel").Visibility=Visibility.Collapsed;Get<StackPanel>("FinishPanel").Visibility=Visibility.Visible;Get<Button>("PrimaryButton").Content=SetupLanguage.T("Готово");}
   // The window is never shown, so measure and arrange must run explicitly before rendering.
   var root=(FrameworkElement)Window.Content;root.Measure(new System.Windows.Size(Window.Width,Window.Height));root.Arrange(new System.Windows.Rect(0,0,Window.Width,Window.Height));root.UpdateLayout();
   // Set after layout because ActualWidth is zero before it. 0.72 matches the "72%" text.
   if(stage=="--preview-progress")Get<Border>("ProgressFill").Width=Get<Grid>("ProgressTrack").ActualWidth*0.72;
   root.UpdateLayout();
   // 144 DPI is 1.5 × 96, so a 500-wide window renders as a 750-pixel bitmap.
   var bitmap=new RenderTargetBitmap((int)(Window.Width*1.5),(int)(Window.Height*1.5),144,144,PixelFormats.Pbgra32);
   bitmap.Render(root);var encoder=new PngBitmapEncoder();encoder.Frames.Add(BitmapFrame.Create(bitmap));
   using(var file=File.Create(path))encoder.Save(file);
  }
 }
}
