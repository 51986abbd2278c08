/*
 * Shows a character image and animated ellipses that follow a connection state and a premium flag,
 * plus a text bubble that grows to fit a message and hides itself again. Setting CharacterType or
 * IsPremium passes through a coerce callback and then UpdateCharacter, which picks transition
 * animations from the old and new types and swaps the image resource. Transitions run one at a
 * time. Each starts right away only while the animation state is None; otherwise it waits in
 * deferredActions. Each completion handler sets the state back to None, which runs the next
 * waiting action. Say starts a five-second DispatcherTimer whose tick shrinks the bubble.
 */
namespace Velbelor.Client.Interface.Controls
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Vpn.Client.Interface.Common;

    /// <summary>
    /// Interaction logic for CharacterControl.xaml
    /// </summary>
    public sealed partial class CharacterControl : UserControl
    {
        /// <summary>
        /// The registered default is the enum's zero value. Every set passes CoerceCharacterType
        /// first, and only accepted changes reach CharacterTypePropertyChanged, which drives the
        /// transition animations and the image swap.
        /// </summary>
        public static readonly DependencyProperty CharacterTypeProperty = DependencyProperty.Register("CharacterType", typeof(CharacterType), typeof(CharacterControl), new FrameworkPropertyMetadata(CharacterTypePropertyChanged, CoerceCharacterType));

        /// <summary>
        /// Changes pass CoerceIsPremium and then reach UpdateCharacter like CharacterType does.
        /// Because the type is unchanged, no transition case matches and only the image is
        /// replaced.
        /// </summary>
        public static readonly DependencyProperty IsPremiumProperty = DependencyProperty.Register("IsPremium", typeof(bool), typeof(CharacterControl), new FrameworkPropertyMetadata(IsPremiumPropertyChanged, CoerceIsPremium));

        /// <summary>
        /// The animation delay timer.
        /// </summary>
        private readonly DispatcherTimer animationDelayTimer;

        /// <summary>
        /// An instance of <see cref="CharacterAnimationState"/>.
        /// Defines the current character animation state.
        /// </summary>
        private CharacterAnimationState characterAnimationState;

        /// <summary>
        /// An instance of <see cref="CharacterType"/>.
        /// Defines the current character type.
        /// </summary>
        private CharacterType characterType;

        /// <summary>
        /// An instance of <see cref="Queue{T}"/>.
        /// Defines a queue of actions that should be performed once the animation has been completed.
        /// </summary>
        private Queue<System.Action> deferredActions;

        /// <summary>
        /// An instance of <see cref="System.EventHandler"/>.
        /// Defines a delegate to be used whenever an animation initiated from the class has completed.
        /// </summary>
        private System.EventHandler eventHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterControl"/> class.
        /// </summary>
        public CharacterControl()
        {
            this.deferredActions = new Queue<System.Action>();
            this.InitializeComponent();
            // This DispatcherTimer constructor starts the timer at once, ticking every 5000 ms on
            // this control's dispatcher. The stop that follows keeps it idle until Say starts it,
            // so no hide runs when the control is created.
            this.animationDelayTimer = new DispatcherTimer(System.TimeSpan.FromMilliseconds(5000), DispatcherPriority.Normal, this.OnAnimationDelayTimerTick, this.Dispatcher);
            this.StopAnimationDelayTimer();
        }

        /// <summary>
        /// Occurs when the connect animation has completed.
        /// </summary>
        public event System.EventHandler ConnectedAnimationCompleted
        {
            // Subscribes without a lock. It reads the current list, builds a combined list, and
            // stores it only if the field still holds what was read.
            add
            {
                System.EventHandler handler2;
                System.EventHandler eventHandler = this.eventHandler;
                do
                {
                    handler2 = eventHandler;
                    System.EventHandler handler3 = (System.EventHandler)System.Delegate.Combine(handler2, value);
                    // CompareExchange returns the field's value from before the exchange. If that
                    // differs from handler2, another thread changed the list in between, so the
                    // loop retries from the newer list and no subscription is lost.
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.eventHandler, handler3, handler2);
                }
                while (eventHandler != handler2);
            }

            // Mirrors the add accessor with Delegate.Remove. Removing a handler that was never
            // added leaves the list as it was, and the loop still ends after one pass.
            remove
            {
                System.EventHandler handler2;
                System.EventHandler eventHandler = this.eventHandler;
                do
                {
                    handler2 = eventHandler;
                    System.EventHandler handler3 = (System.EventHandler)System.Delegate.Remove(handler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.eventHandler, handler3, handler2);
                }
                while (eventHandler != handler2);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the type of character to use.
        /// </summary>
        public CharacterType CharacterType
        {
            get => (CharacterType)this.GetValue(CharacterTypeProperty);

            set => this.SetValue(CharacterTypeProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the character should be a premium one.
        /// </summary>
        public bool IsPremium
        {
            get => (bool)this.GetValue(IsPremiumProperty);

            set => this.SetValue(IsPremiumProperty, value);
        }

        /// <summary>
        /// Gets or sets a value.
        /// Indicating the current character animation state.
        /// </summary>
        private CharacterAnimationState CurrentCharacterAnimationState
        {
            get => this.characterAnimationState;

            set
            {
                // Only a change into None with work waiting runs anything, and it runs just one
                // queued action. The chain goes on because that action usually sets a non-None
                // state and its own completion sets None again. Setting None while already None
                // does nothing, so a repeated completion signal cannot start two queued actions.
                if (this.characterAnimationState != value &&
                    value == CharacterAnimationState.None &&
                    this.deferredActions.Any())
                {
                    // The state is stored before the action runs. The action's own assignment,
                    // such as AnimatingToDisconnect, then overwrites None. Until it does, any
                    // PlayIfAnimationAllows call the action makes still sees None and runs at
                    // once.
                    this.characterAnimationState = value;
                    System.Action action = this.deferredActions.Dequeue();
                    action();
                }
                else
                {
                    this.characterAnimationState = value;
                }
            }
        }

        /// <summary>
        /// Coerces a specified value.
        /// </summary>
        /// <param name="characterControl">The current instance of <see cref="CharacterControl"/>.</param>
        /// <param name="value">The value to coerce.</param>
        /// <returns>The coerced value.</returns>
        private static object CoerceCharacterType(DependencyObject characterControl, object value)
        {
            // Returning DependencyProperty.UnsetValue from a WPF coerce callback rejects the new
            // value and keeps the current one. A set to the same type is dropped. Error also
            // cannot go straight to Disconnected: setting Disconnected while Error shows leaves
            // Error and its image in place, while Connecting is accepted.
            CharacterControl currentCharacterControl = (CharacterControl)characterControl;
            CharacterType valueType = (CharacterType)value;

            if (currentCharacterControl.CharacterType == valueType)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
            else if (currentCharacterControl.CharacterType == CharacterType.Error && valueType == CharacterType.Disconnected)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Occurs when the <see cref="CharacterType"/> property has changed.
        /// </summary>
        /// <param name="characterControl">The current instance of <see cref="CharacterControl"/>.</param>
        /// <param name="args">The property change event arguments.</param>
        private static void CharacterTypePropertyChanged(DependencyObject characterControl, DependencyPropertyChangedEventArgs args)
        {
            CharacterControl currentCharacterControl = (CharacterControl)characterControl;
            // Runs only for values the coerce step accepted, so UpdateCharacter never sees a
            // rejected type.
            currentCharacterControl.UpdateCharacter();
        }

        /// <summary>
        /// Coerces a specified value.
        /// </summary>
        /// <param name="characterControl">The current instance of <see cref="CharacterControl"/>.</param>
        /// <param name="value">The value to coerce.</param>
        /// <returns>The coerced value.</returns>
        private static object CoerceIsPremium(DependencyObject characterControl, object value)
        {
            CharacterControl currentCharacterControl = (CharacterControl)characterControl;
            bool isPremium = (bool)value;

            // Same rejection rule as CharacterType: assigning the value already held is dropped
            // before the changed callback.
            if (isPremium == currentCharacterControl.IsPremium)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            return isPremium;
        }

        /// <summary>
        /// Occurs when the <see cref="IsPremium"/> property has changed.
        /// </summary>
        /// <param name="characterControl">The current instance of <see cref="CharacterControl"/>.</param>
        /// <param name="args">The property change event arguments.</param>
        private static void IsPremiumPropertyChanged(DependencyObject characterControl, DependencyPropertyChangedEventArgs args)
        {
            CharacterControl currentCharacterControl = (CharacterControl)characterControl;
            currentCharacterControl.UpdateCharacter();
        }

        /// <summary>
        /// Invokes an action once a delay has elapsed.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        /// <param name="milliseconds">The delay in milliseconds.</param>
        private static async void InvokeAfterDelay(System.Action action, int milliseconds)
        {
            // The caller does not wait. Started on the UI thread, the continuation after the await
            // resumes on the dispatcher through WPF's synchronization context, so the action may
            // touch elements. This staggers the shrink animations.
            await Task.Delay(milliseconds);
            action();
        }

        /// <summary>
        /// Occurs when the <see cref="DispatcherTimer"/> has ticked.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void OnAnimationDelayTimerTick(object sender, System.EventArgs args)
        {
            // Stopping first makes the timer one-shot. Left running, it would tick every five
            // seconds and start another hide each time.
            this.StopAnimationDelayTimer();
            this.HideMessage();
        }

        /// <summary>
        /// Sets up the character's say animation.
        /// </summary>
        /// <param name="message">The message to show along with the animation.</param>
        public void Say(string message)
        {
            // If the same text is still inside its display window, only the countdown restarts, so
            // the bubble does not collapse and regrow. If the timer has stopped, meaning the
            // bubble has hidden or is hiding, the same text gets the full show animation again.
            if (this.MessageText.Text == message && this.animationDelayTimer.IsEnabled)
            {
                this.StopAnimationDelayTimer();
                this.ResetAnimationDelayTimer();
                return;
            }

            this.MessageText.Text = message;
            // A detached TextBlock, never added to the visual tree, works out how large the text
            // renders with these font settings. MaxWidth 300 forces long messages to wrap instead
            // of widening the bubble.
            TextBlock textBlockTemp = new TextBlock
            {
                Text = message,
                FontSize = 12,
                FontFamily = new FontFamily(Properties.Resources.FontName),
                FontWeight = FontWeights.DemiBold,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 300
            };

            // Measuring with unbounded space and then arranging at the desired size fills
            // ActualWidth and ActualHeight with the text's natural size.
            textBlockTemp.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            textBlockTemp.Arrange(new Rect(textBlockTemp.DesiredSize));
            // Padding is added around the measured text. For example, text measuring 120 by 16
            // gives a bubble target of 152 by 28.
            double desiredHeight = textBlockTemp.ActualHeight + 12;
            double desiredWidth = textBlockTemp.ActualWidth + 32;
            // Both animations start from 0 on every new message, so a bubble already showing other
            // text snaps shut and grows again to the new size.
            DoubleAnimation heightAnimation = new DoubleAnimation(0, desiredHeight, new Duration(System.TimeSpan.FromMilliseconds(500)))
            {
                EasingFunction = new BounceEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Bounces = 0,
                    Bounciness = 9
                }
            };

            DoubleAnimation widthAnimation = new DoubleAnimation(0, desiredWidth, new Duration(System.TimeSpan.FromMilliseconds(500)))
            {
                EasingFunction = new BounceEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Bounces = 0,
                    Bounciness = 9
                }
            };

            // BeginAnimation replaces any animation already running on these properties, including
            // a hide that is partway through.
            this.MessageContainer.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
            this.MessageContainer.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
            // Stopping the timer before starting it again restarts its interval, so each new
            // message gets a full five seconds.
            this.StopAnimationDelayTimer();
            this.ResetAnimationDelayTimer();
        }

        /// <summary>
        /// Starts the animation delay timer.
        /// </summary>
        private void ResetAnimationDelayTimer()
        {
            this.animationDelayTimer.Start();
        }

        /// <summary>
        /// Stops the animation delay timer.
        /// </summary>
        private void StopAnimationDelayTimer()
        {
            this.animationDelayTimer.Stop();
        }

        /// <summary>
        /// Hides the character message.
        /// </summary>
        private void HideMessage()
        {
            // These reads return the effective value, including a held animation value. After a
            // show they are the bubble's shown size. NaN means the size was never set, and it is
            // treated as 0, so hiding a never-shown bubble animates from 0 to 0.
            double desiredHeight = this.MessageContainer.Height;
            double desiredWidth = this.MessageContainer.Width;

            if (double.IsNaN(desiredHeight))
            {
                desiredHeight = 0;
            }

            if (double.IsNaN(desiredWidth))
            {
                desiredWidth = 0;
            }

            // EaseIn mirrors the EaseOut used when showing, so the bubble's motion on hiding is
            // the reverse of its motion on showing.
            DoubleAnimation heightAnimation = new DoubleAnimation(desiredHeight, 0, new Duration(System.TimeSpan.FromMilliseconds(500)))
            {
                EasingFunction = new BounceEase
                {
                    EasingMode = EasingMode.EaseIn,
                    Bounces = 0,
                    Bounciness = 9
                }
            };

            DoubleAnimation widthAnimation = new DoubleAnimation(desiredWidth, 0, new Duration(System.TimeSpan.FromMilliseconds(500)))
            {
                EasingFunction = new BounceEase
                {
                    EasingMode = EasingMode.EaseIn,
                    Bounces = 0,
                    Bounciness = 9
                }
            };

            this.MessageContainer.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
            this.MessageContainer.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
        }

        /// <summary>
        /// Plays an action if the animation allows it.
        /// </summary>
        /// <param name="action">The action to play.</param>
        private void PlayIfAnimationAllows(System.Action action)
        {
            // If nothing is playing, the action runs now. Otherwise it joins the back of the queue
            // and runs, in order, once the CurrentCharacterAnimationState setter sees the running
            // transition finish.
            if (this.CurrentCharacterAnimationState == CharacterAnimationState.None)
            {
                action();
            }
            else
            {
                this.deferredActions.Enqueue(action);
            }
        }

        /// <summary>
        /// Gets a character image.
        /// </summary>
        /// <returns>A character image.</returns>
        private ImageSource GetCharacterImage()
        {
            // Maps each type to its segment of the resource key. A CharacterType outside these
            // four entries makes the indexer below throw KeyNotFoundException.
            Dictionary<CharacterType, string> characterNames = new Dictionary<CharacterType, string>
            {
                { CharacterType.Connected, Properties.Resources.ConnectedCharacterImageResourceKey },
                { CharacterType.Disconnected, Properties.Resources.DisconnectedCharacterImageResourceKey },
                { CharacterType.Connecting, Properties.Resources.ConnectingCharacterImageResourceKey },
                { CharacterType.Error, Properties.Resources.ErrorCharacterImageResourceKey }
            };

            // The key is the base key, then the type segment, then the premium segment when
            // IsPremium is set. FindResource throws if no resource with that key can be found.
            System.Text.StringBuilder characterImageName = new System.Text.StringBuilder(Properties.Resources.CharacterImageResourceKey);
            characterImageName.Append(characterNames[this.CharacterType]);
            if (this.IsPremium)
            {
                characterImageName.Append(Properties.Resources.PremiumCharacterImageResourceKey);
            }

            return (ImageSource)this.FindResource(characterImageName.ToString());
        }

        /// <summary>
        /// Updates the character UI according to the state of the character.
        /// </summary>
        private void UpdateCharacter()
        {
            // This switches on the field, which still holds the type shown before this change.
            // Each helper then switches on the new property value, so the pair of old and new
            // types picks the animation. When only IsPremium changed, old equals new and no helper
            // has a matching case.
            switch (this.characterType)
            {
                case CharacterType.Disconnected:
                    this.AnimateFromDisconnectedCharacter();
                    break;

                case CharacterType.Connected:
                    this.AnimateFromConnectedCharacter();
                    break;

                case CharacterType.Connecting:
                    this.AnimateFromConnectingCharacter();
                    break;

                case CharacterType.Error:
                    this.AnimateFromErrorCharacter();
                    break;
            }

            // The field is updated only after the animations are chosen, so the next change treats
            // this type as the previous one.
            this.characterType = this.CharacterType;
            // The image is swapped immediately, even when the matching transition is still waiting
            // in the queue.
            this.CharacterImage.Source = this.GetCharacterImage();
        }

        /// <summary>
        /// Plays the animations leading away from the connected character.
        /// </summary>
        private void AnimateFromConnectedCharacter()
        {
            // Going to Connecting first shrinks the connected ellipses and then queues the pulse.
            // If idle, the shrink starts at once and sets AnimatingToDisconnect, so
            // AnimateConnecting waits until the shrink's outer animation completes about 1200 ms
            // later.
            switch (this.CharacterType)
            {
                case CharacterType.Disconnected:
                    this.PlayIfAnimationAllows(this.AnimateToDisconnectedCharacter);
                    break;

                case CharacterType.Error:
                    this.PlayIfAnimationAllows(this.AnimateToErrorCharacter);
                    break;

                case CharacterType.Connecting:
                    this.PlayIfAnimationAllows(this.AnimateToDisconnectedCharacter);
                    this.PlayIfAnimationAllows(this.AnimateConnecting);
                    break;
            }
        }

        /// <summary>
        /// Plays the animations leading away from the connecting character.
        /// </summary>
        private void AnimateFromConnectingCharacter()
        {
            // The connecting pulse holds AnimatingConnection indefinitely, so each case stops it
            // first. For Connected and Error, that returns the state to None, and the next
            // animation can start right away. AnimateConnecting only animates LoadingEllipse and
            // MainEllipse, so stopping it is all the Disconnected case does.
            switch (this.CharacterType)
            {
                case CharacterType.Connected:
                    this.StopConnectingCharacterAnimation();
                    this.PlayIfAnimationAllows(this.AnimateToConnectedCharacter);
                    break;

                case CharacterType.Disconnected:
                    this.StopConnectingCharacterAnimation();
                    break;

                case CharacterType.Error:
                    this.StopConnectingCharacterAnimation();
                    this.PlayIfAnimationAllows(this.AnimateToErrorCharacter);
                    break;
            }
        }

        /// <summary>
        /// Plays the animations leading away from the disconnected character.
        /// </summary>
        private void AnimateFromDisconnectedCharacter()
        {
            // Only Connecting and Error have animations here. Any other target leaves the ellipses
            // as they are and relies on the image swap in UpdateCharacter.
            switch (this.CharacterType)
            {
                case CharacterType.Connecting:
                    this.PlayIfAnimationAllows(this.AnimateConnecting);
                    break;

                case CharacterType.Error:
                    this.PlayIfAnimationAllows(this.AnimateToErrorCharacter);
                    break;
            }
        }

        /// <summary>
        /// Plays the animations leading away from the error character.
        /// </summary>
        private void AnimateFromErrorCharacter()
        {
            // Only a move to Connecting plays anything. The error visuals are dismissed first, and
            // the pulse is queued behind that dismissal so it starts when the shrink completes.
            if (this.CharacterType == CharacterType.Connecting)
            {
                this.PlayIfAnimationAllows(this.DismissErrorCharacter);
                this.PlayIfAnimationAllows(this.AnimateConnecting);
            }
        }

        /// <summary>
        /// Stops the connecting character animation.
        /// </summary>
        private void StopConnectingCharacterAnimation()
        {
            // Delegates made from the same method on the same instance compare equal, so Contains
            // finds the queued entry. If it is still queued, the pulse never started, and it is
            // simply removed while the other entries keep their order.
            if (this.deferredActions.Contains(this.AnimateConnecting))
            {
                this.deferredActions = new Queue<System.Action>(this.deferredActions.Where(x => x != this.AnimateConnecting));
            }
            else
            {
                // Passing null to BeginAnimation removes the running animation, and each size
                // returns to its base value.
                this.LoadingEllipse.BeginAnimation(FrameworkElement.WidthProperty, null);
                this.LoadingEllipse.BeginAnimation(FrameworkElement.HeightProperty, null);
                this.MainEllipse.BeginAnimation(FrameworkElement.WidthProperty, null);
                this.MainEllipse.BeginAnimation(FrameworkElement.HeightProperty, null);
                // This assignment starts the next queued action, but only when the state was
                // something other than None.
                this.CurrentCharacterAnimationState = CharacterAnimationState.None;
            }
        }

        /// <summary>
        /// Animates the character to the connected state.
        /// </summary>
        private void AnimateToConnectedCharacter()
        {
            // The state is set before anything animates, so any transition requested during the
            // growth is queued instead of running over it.
            this.CurrentCharacterAnimationState = CharacterAnimationState.AnimatingToConnect;
            this.ConnectedOuterEllipse.Fill = new SolidColorBrush(Color.FromRgb(0, 90, 255));
            this.ConnectedMainEllipse.Fill = new SolidColorBrush(Color.FromRgb(64, 131, 255));
            this.ConnectedMainEllipse.Stroke = new SolidColorBrush(Color.FromRgb(91, 148, 255));
            this.ConnectedLoadingEllipse.Fill = new SolidColorBrush(Color.FromRgb(110, 160, 253));
            this.ConnectedMainEllipse.Stroke = new SolidColorBrush(Color.FromRgb(131, 175, 255));
            // One animation instance drives both width and height, which keeps each ellipse round.
            // All three start together, lasting 1200, 800 and 400 ms, so the innermost finishes
            // first and the outer one marks the end of the transition.
            DoubleAnimation connectedOuterEllipseAnimation = new DoubleAnimation(0, 247, new Duration(System.TimeSpan.FromMilliseconds(1200)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            DoubleAnimation connectedMainEllipseAnimation = new DoubleAnimation(0, 216.69, new Duration(System.TimeSpan.FromMilliseconds(800)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            DoubleAnimation connectedLoadingEllipseAnimation = new DoubleAnimation(0, 184.13, new Duration(System.TimeSpan.FromMilliseconds(400)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            // The handler is attached before BeginAnimation creates the animation clocks, so
            // completion of the outer growth is observed.
            connectedOuterEllipseAnimation.Completed += this.OnConnectedOuterAnimationCompleted;
            this.ConnectedOuterEllipse.BeginAnimation(FrameworkElement.WidthProperty, connectedOuterEllipseAnimation);
            this.ConnectedOuterEllipse.BeginAnimation(FrameworkElement.HeightProperty, connectedOuterEllipseAnimation);
            this.ConnectedMainEllipse.BeginAnimation(FrameworkElement.WidthProperty, connectedMainEllipseAnimation);
            this.ConnectedMainEllipse.BeginAnimation(FrameworkElement.HeightProperty, connectedMainEllipseAnimation);
            this.ConnectedLoadingEllipse.BeginAnimation(FrameworkElement.WidthProperty, connectedLoadingEllipseAnimation);
            this.ConnectedLoadingEllipse.BeginAnimation(FrameworkElement.HeightProperty, connectedLoadingEllipseAnimation);
        }

        /// <summary>
        /// Animates the character to the disconnected state.
        /// </summary>
        private void AnimateToDisconnectedCharacter()
        {
            // Marks a transition in progress so requests made during the shrink are queued.
            this.CurrentCharacterAnimationState = CharacterAnimationState.AnimatingToDisconnect;

            // The shrink runs from the sizes the grow animations reach, and each ring uses EaseIn.
            DoubleAnimation animateOuter = new DoubleAnimation(247, 0, new Duration(System.TimeSpan.FromMilliseconds(1200)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            DoubleAnimation animateMain = new DoubleAnimation(216.69, 0, new Duration(System.TimeSpan.FromMilliseconds(800)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            DoubleAnimation animateLoading = new DoubleAnimation(184.13, 0, new Duration(System.TimeSpan.FromMilliseconds(400)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            animateOuter.Completed += this.OnDisconnectAnimationCompleted;
            this.ConnectedOuterEllipse.BeginAnimation(FrameworkElement.WidthProperty, animateOuter);
            this.ConnectedOuterEllipse.BeginAnimation(FrameworkElement.HeightProperty, animateOuter);
            // The inner rings start late so all three reach zero together. The main ring starts at
            // 400 ms and runs 800 ms; the loading ring starts at 800 ms and runs 400 ms. Both end
            // at 1200 ms with the outer ring, whose Completed event ends the transition.
            InvokeAfterDelay(
                () =>
                {
                    this.ConnectedMainEllipse.BeginAnimation(FrameworkElement.WidthProperty, animateMain);
                    this.ConnectedMainEllipse.BeginAnimation(FrameworkElement.HeightProperty, animateMain);
                },
                400);
            InvokeAfterDelay(
                () =>
                {
                    this.ConnectedLoadingEllipse.BeginAnimation(FrameworkElement.WidthProperty, animateLoading);
                    this.ConnectedLoadingEllipse.BeginAnimation(FrameworkElement.HeightProperty, animateLoading);
                },
                800);
        }

        /// <summary>
        /// Animates the character to the error state.
        /// </summary>
        private void AnimateToErrorCharacter()
        {
            // Runs the same growth as AnimateToConnectedCharacter with different brushes. Its
            // completion handler only resets the state and raises no event.
            this.CurrentCharacterAnimationState = CharacterAnimationState.AnimatingToError;
            this.ConnectedOuterEllipse.Fill = new SolidColorBrush(Color.FromRgb(255, 94, 94));
            this.ConnectedMainEllipse.Fill = new SolidColorBrush(Color.FromRgb(255, 134, 134));
            this.ConnectedMainEllipse.Stroke = new SolidColorBrush(Color.FromRgb(255, 150, 150));
            this.ConnectedLoadingEllipse.Fill = new SolidColorBrush(Color.FromRgb(247, 158, 158));
            this.ConnectedMainEllipse.Stroke = new SolidColorBrush(Color.FromRgb(255, 172, 172));
            DoubleAnimation connectedOuterEllipseAnimation = new DoubleAnimation(0, 247, new Duration(System.TimeSpan.FromMilliseconds(1200)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            DoubleAnimation connectedMainEllipseAnimation = new DoubleAnimation(0, 216.69, new Duration(System.TimeSpan.FromMilliseconds(800)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            DoubleAnimation connectedLoadingEllipseAnimation = new DoubleAnimation(0, 184.13, new Duration(System.TimeSpan.FromMilliseconds(400)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            connectedOuterEllipseAnimation.Completed += this.OnErrorEllipseAnimationCompleted;
            this.ConnectedOuterEllipse.BeginAnimation(FrameworkElement.WidthProperty, connectedOuterEllipseAnimation);
            this.ConnectedOuterEllipse.BeginAnimation(FrameworkElement.HeightProperty, connectedOuterEllipseAnimation);
            this.ConnectedMainEllipse.BeginAnimation(FrameworkElement.WidthProperty, connectedMainEllipseAnimation);
            this.ConnectedMainEllipse.BeginAnimation(FrameworkElement.HeightProperty, connectedMainEllipseAnimation);
            this.ConnectedLoadingEllipse.BeginAnimation(FrameworkElement.WidthProperty, connectedLoadingEllipseAnimation);
            this.ConnectedLoadingEllipse.BeginAnimation(FrameworkElement.HeightProperty, connectedLoadingEllipseAnimation);
        }

        /// <summary>
        /// Plays the connecting character animation.
        /// </summary>
        private void AnimateConnecting()
        {
            // This pulse repeats forever and has no Completed handler. The state stays
            // AnimatingConnection until StopConnectingCharacterAnimation clears it, and anything
            // queued behind it waits until then.
            this.CurrentCharacterAnimationState = CharacterAnimationState.AnimatingConnection;
            // Each size runs from the first value to the second over 2500 ms and then reverses.
            // One full pulse takes 5000 ms.
            DoubleAnimation connectingLoadingEllipseAnimation = new DoubleAnimation(211.69, 184.13, new Duration(System.TimeSpan.FromMilliseconds(2500)))
            {
                RepeatBehavior = RepeatBehavior.Forever,
                AutoReverse = true,
                EasingFunction = new ElasticEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Oscillations = 5
                }
            };

            this.LoadingEllipse.BeginAnimation(FrameworkElement.WidthProperty, connectingLoadingEllipseAnimation);
            this.LoadingEllipse.BeginAnimation(FrameworkElement.HeightProperty, connectingLoadingEllipseAnimation);
            DoubleAnimation connectingMainEllipseAnimation = new DoubleAnimation(240, 216.69, new Duration(System.TimeSpan.FromMilliseconds(2500)))
            {
                RepeatBehavior = RepeatBehavior.Forever,
                AutoReverse = true,
                EasingFunction = new ElasticEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Oscillations = 3
                }
            };

            this.MainEllipse.BeginAnimation(FrameworkElement.WidthProperty, connectingMainEllipseAnimation);
            this.MainEllipse.BeginAnimation(FrameworkElement.HeightProperty, connectingMainEllipseAnimation);
        }

        /// <summary>
        /// Dismisses the error character.
        /// </summary>
        private void DismissErrorCharacter()
        {
            // If the error growth is still queued, it never played and there is nothing to
            // dismiss. It is dropped, and the method returns without changing the state.
            if (this.deferredActions.Contains(this.AnimateToErrorCharacter))
            {
                this.deferredActions = new Queue<System.Action>(this.deferredActions.Where(x => x != this.AnimateToErrorCharacter));
                return;
            }

            // Shrinks the rings with the same staggered timing as AnimateToDisconnectedCharacter,
            // ending together at 1200 ms.
            this.CurrentCharacterAnimationState = CharacterAnimationState.DismissingError;
            DoubleAnimation animateOuter = new DoubleAnimation(247, 0, new Duration(System.TimeSpan.FromMilliseconds(1200)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            DoubleAnimation animateMain = new DoubleAnimation(216.69, 0, new Duration(System.TimeSpan.FromMilliseconds(800)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            DoubleAnimation animateLoading = new DoubleAnimation(184.13, 0, new Duration(System.TimeSpan.FromMilliseconds(400)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            animateOuter.Completed += this.OnErrorDismissComplete;
            this.ConnectedOuterEllipse.BeginAnimation(FrameworkElement.WidthProperty, animateOuter);
            this.ConnectedOuterEllipse.BeginAnimation(FrameworkElement.HeightProperty, animateOuter);
            InvokeAfterDelay(
                () =>
                {
                    this.ConnectedMainEllipse.BeginAnimation(FrameworkElement.WidthProperty, animateMain);
                    this.ConnectedMainEllipse.BeginAnimation(FrameworkElement.HeightProperty, animateMain);
                },
                400);
            InvokeAfterDelay(
                () =>
                {
                    this.ConnectedLoadingEllipse.BeginAnimation(FrameworkElement.WidthProperty, animateLoading);
                    this.ConnectedLoadingEllipse.BeginAnimation(FrameworkElement.HeightProperty, animateLoading);
                },
                800);
        }

        /// <summary>
        /// Occurs when the connect animation has completed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void OnConnectedOuterAnimationCompleted(object sender, System.EventArgs args)
        {
            // The state becomes None before subscribers are told, so the next queued transition
            // may already have started when ConnectedAnimationCompleted is raised. It is raised
            // with a null sender.
            this.CurrentCharacterAnimationState = CharacterAnimationState.None;
            if (this.eventHandler != null)
            {
                this.eventHandler(null, new System.EventArgs());
            }
        }

        /// <summary>
        /// Occurs when the disconnect animation has completed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void OnDisconnectAnimationCompleted(object sender, System.EventArgs args)
        {
            // Ends the disconnect shrink. Resetting to None lets the next queued action run, for
            // example the pulse queued on a move from Connected to Connecting.
            this.CurrentCharacterAnimationState = CharacterAnimationState.None;
        }

        /// <summary>
        /// Occurs when the error has been dismissed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void OnErrorDismissComplete(object sender, System.EventArgs args)
        {
            // Ends the error dismissal. The pulse queued behind it on a move from Error to
            // Connecting starts from here.
            this.CurrentCharacterAnimationState = CharacterAnimationState.None;
        }

        /// <summary>
        /// Occurs when the error animation has completed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void OnErrorEllipseAnimationCompleted(object sender, System.EventArgs args)
        {
            // Ends the error growth. The error visuals stay shown until a later
            // DismissErrorCharacter shrinks them.
            this.CurrentCharacterAnimationState = CharacterAnimationState.None;
        }
    }
}
