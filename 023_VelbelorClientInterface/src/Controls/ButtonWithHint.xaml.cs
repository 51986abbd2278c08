namespace Velbelor.Client.Interface.Controls
{
  using System.CodeDom.Compiler;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Markup;
  using System.Windows.Media;

  /// <summary>
  /// Кнопка со всплывающей подсказкой.
  /// </summary>
  public sealed class ButtonWithHint : UserControl, ICommandSource, IComponentConnector
  {
    /// <summary>
    /// Коснтруктор.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ButtonWithHint()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// DependencyProperty для текста, отображаемого в кнопке.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register(nameof(Text), typeof(string), typeof(ButtonWithHint));

    /// <summary>
    /// DependencyProperty для строки с тарифом.
    /// </summary>
    public static readonly DependencyProperty CostProperty =
      DependencyProperty.Register(nameof(Cost), typeof(string), typeof(ButtonWithHint));

    /// <summary>
    /// DependencyProperty для текста, отображаемого всплывающей подсказкой.
    /// </summary>
    public static readonly DependencyProperty HintProperty =
      DependencyProperty.Register(nameof(Hint), typeof(string), typeof(ButtonWithHint));

    /// <summary>
    /// DependencyProperty для цвета кнопки.
    /// </summary>
    public static readonly DependencyProperty ButtonColorProperty =
      DependencyProperty.Register(nameof(ButtonColor), typeof(SolidColorBrush), typeof(ButtonWithHint));

    /// <summary>
    /// DependencyProperty для команды, вызываемой при нажатии на кнопку.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
      DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(ButtonWithHint));

    /// <summary>
    /// DependencyProperty для параметра команды, вызываемой при нажатии на кнопку.
    /// </summary>
    public static readonly DependencyProperty CommandParameterProperty =
      DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(ButtonWithHint));

    /// <summary>
    /// DependencyProperty для элемента, на котором команда вызывается.
    /// </summary>
    public static readonly DependencyProperty CommandTargetProperty =
      DependencyProperty.Register(nameof(CommandTarget), typeof(IInputElement), typeof(ButtonWithHint));

    /// <summary>
    /// Отображаемый текст.
    /// </summary>
    public string Text
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => (string)this.GetValue(TextProperty);
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.SetValue(TextProperty, value);
    }

    /// <summary>
    /// Строка с тарифом.
    /// </summary>
    public string Cost
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => (string)this.GetValue(CostProperty);
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.SetValue(CostProperty, value);
    }

    /// <summary>
    /// Строка с подсказкой.
    /// </summary>
    public string Hint
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => (string)this.GetValue(HintProperty);
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.SetValue(HintProperty, value);
    }

    /// <summary>
    /// Цвет кнопки.
    /// </summary>
    public SolidColorBrush ButtonColor
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => (SolidColorBrush)this.GetValue(ButtonColorProperty);
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.SetValue(ButtonColorProperty, value);
    }

    /// <summary>
    /// Видимость всплывающей подсказки.
    /// </summary>
    public Visibility IsHintVisible
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        if (string.IsNullOrWhiteSpace(this.Hint))
        {
          return Visibility.Collapsed;
        }

        return Visibility.Visible;
      }
    }

    /// <summary>
    /// Команда, привязанная к кнопке.
    /// </summary>
    public ICommand Command
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => (ICommand)this.GetValue(CommandProperty);
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.SetValue(CommandProperty, value);
    }

    /// <summary>
    /// Параметр команды, привязанной к кнопке.
    /// </summary>
    public object CommandParameter
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => this.GetValue(CommandParameterProperty);
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.SetValue(CommandParameterProperty, value);
    }

    /// <summary>
    /// Элемент, для которого вызывается команда.
    /// </summary>
    public IInputElement CommandTarget
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => (IInputElement)this.GetValue(CommandTargetProperty);
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.SetValue(CommandTargetProperty, value);
    }

    /// <summary>
    /// Метод инициализации элементов.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [GeneratedCode("PresentationBuildTasks", "5.0.0.0")]
    [DebuggerNonUserCode]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
      {
        return;
      }

      this._contentLoaded = true;
      var uri = new System.Uri("/Velbelor.Client.Interface;component/controls/buttonwithhint.xaml", System.UriKind.Relative);
      Application.LoadComponent(this, uri);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [GeneratedCode("PresentationBuildTasks", "5.0.0.0")]
    [DebuggerNonUserCode]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
        this._contentLoaded = true;
    }

    private bool _contentLoaded;
  }
}
