/*
 * Adds mouse behaviour to a horizontal ScrollViewer strip: a horizontal wheel or Shift+wheel
 * scrolls the strip, a plain vertical wheel scrolls the nearest outer ScrollViewer, and a
 * left-button drag past a small threshold pans the strip. Attach binds at once if the host is
 * loaded, otherwise on Loaded, and keeps retrying on each SizeChanged until the ScrollViewer and
 * its content exist. Handlers sit on both the content and the ScrollContentPresenter and also
 * receive already-handled events, so one wheel event can arrive twice and is deduplicated by
 * reference. Press, move and release share the gesture flags; _dragged outlives release so the
 * host can swallow the click that ends a drag.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using Windows.UI.Core;

namespace FenleNo.Components;

/// <summary>
/// 横向条带的滚轮 / 鼠标左键拖拽交互：横向滚轮或 Shift+滚轮横向滚动条带，纯纵向滚轮交给外层页面滚动，
/// 鼠标左键拖拽横向平移条带。
/// </summary>
public sealed class HorizontalStripScroller {
    /// <summary>
    /// Pixels of horizontal pointer travel before a press becomes a drag.
    /// </summary>
    private const double DragThreshold = 6;

    private readonly FrameworkElement _host;
    private ScrollViewer? _strip;
    private ScrollViewer? _page;
    private UIElement? _surface;
    /// <summary>
    /// Stays true only while waiting on SizeChanged, so the handler is added at most once.
    /// </summary>
    private bool _retrying;
    /// <summary>
    /// The last wheel event args handled, compared by reference against the second listener's copy
    /// of the same event.
    /// </summary>
    private object? _lastWheel;
    private bool _pressed;
    private bool _dragging;
    /// <summary>
    /// Not cleared on release or by ConsumeDrag; only the next press resets it.
    /// </summary>
    private bool _dragged;
    private double _pressX;
    /// <summary>
    /// Drag offsets are computed from these press-time values, not incrementally.
    /// </summary>
    private double _pressOffset;

    private HorizontalStripScroller(FrameworkElement host) {
        _host = host;
        // Bind needs the visual tree, so an unloaded host waits for its first Loaded.
        if (host.IsLoaded) Bind();
        else host.Loaded += OnHostLoaded;
        host.Unloaded += OnHostUnloaded;
    }

    /// <summary>接入一个 ScrollViewer 或内含它的宿主元素。</summary>
    public static HorizontalStripScroller Attach(FrameworkElement host) => new(host);

    /// <summary>实际承载的 ScrollViewer，未就绪时为 null。供宿主配置滚动条可见性与偏移。</summary>
    public ScrollViewer? Strip => _strip;

    /// <summary>若刚结束的按压手势是拖拽而非点击，则返回 true。用于吞掉拖拽后的 Click。</summary>
    public bool ConsumeDrag() => _dragged;

    private void OnHostLoaded(object sender, RoutedEventArgs e) {
        _host.Loaded -= OnHostLoaded;
        Bind();
    }

    private void OnHostUnloaded(object sender, RoutedEventArgs e) {
        _pressed = _dragging = false;
        _page = null; // 缓存的祖先若脱离树再复用会失效
    }

    /// <summary>
    /// 绑定到横向 ScrollViewer 及其内容。内容与 ScrollContentPresenter 两层都监听，
    /// OnWheel 的幂等标记保证同一次滚轮即便路由到多层也只消费一次。
    /// </summary>
    private void Bind() {
        // A bound surface makes later calls do nothing, so handlers are never registered twice.
        if (_surface != null) return;
        _strip = _host as ScrollViewer ?? FindDescendant<ScrollViewer>(_host);
        if (_strip == null) {
            RetryWhenMeasured();
            return;
        }
        // Hides the bar only; the strip can still be scrolled by wheel and drag.
        _strip.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        if (_strip.Content is not UIElement surface) {
            RetryWhenMeasured();
            return;
        }
        _surface = surface;
        StopRetrying();
        Listen(surface); // ScrollViewer 的内容
        var presenter = FindDescendant<ScrollContentPresenter>(_strip);
        // The presenter found under the strip is skipped when it is the content itself.
        if (presenter != null && !ReferenceEquals(presenter, surface)) Listen(presenter);
    }

    private void Listen(UIElement element) {
        // Passing true delivers these events even after an inner element marked them handled.
        element.AddHandler(UIElement.PointerWheelChangedEvent, new PointerEventHandler(OnWheel), true);
        element.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler(OnPressed), true);
        element.AddHandler(UIElement.PointerMovedEvent, new PointerEventHandler(OnMoved), true);
        element.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler(OnReleased), true);
        element.AddHandler(UIElement.PointerCaptureLostEvent, new PointerEventHandler(OnReleased), true);
        element.AddHandler(UIElement.PointerCanceledEvent, new PointerEventHandler(OnReleased), true);
    }

    private void RetryWhenMeasured() {
        if (_retrying) return;
        _retrying = true;
        _host.SizeChanged += OnHostSizeChanged;
    }

    private void StopRetrying() {
        if (!_retrying) return;
        _retrying = false;
        _host.SizeChanged -= OnHostSizeChanged;
    }

    // ScrollViewer 或其 Content 未就绪时：用尺寸变化作信号重试。
    private void OnHostSizeChanged(object sender, SizeChangedEventArgs e) => Bind();

    private void OnWheel(object sender, PointerRoutedEventArgs e) {
        if (ReferenceEquals(_lastWheel, e)) return; // 同一次滚轮已在另一层处理（Handled 不阻止同一事件再冒泡过来）
        _lastWheel = e;
        var strip = _strip;
        if (strip == null) return;
        var pointProperties = e.GetCurrentPoint(strip).Properties;
        var delta = pointProperties.MouseWheelDelta;
        if (delta == 0) return; // delta 为 0 时不滚
        if (pointProperties.IsHorizontalMouseWheel || IsShiftDown(e)) {
            // A horizontal delta of 120 moves the offset right by 120; Shift plus a vertical 120
            // moves it left by 120.
            var direction = pointProperties.IsHorizontalMouseWheel ? 1 : -1;
            strip.ChangeView(strip.HorizontalOffset + direction * delta, null, null, disableAnimation: true);
            e.Handled = true;
            return;
        }

        // 纯纵向：交给外层页面滚动。
        e.Handled = true;
        // Cached until Unloaded clears it.
        _page ??= FindAncestorScrollViewer(_host);
        var page = _page;
        if (page == null) return; // 无外层 ScrollViewer：什么都不做
        // A positive delta scrolls up, e.g. offset 300 with delta 120 becomes 180.
        page.ChangeView(null, page.VerticalOffset - delta, null, disableAnimation: true);
    }

    /// <summary>Shift 既看事件自带的修饰键，也看当前线程的键盘状态；两个来源都看。</summary>
    private static bool IsShiftDown(PointerRoutedEventArgs e) {
        if (e.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift)) return true;
        try {
            var state = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift);
            return state.HasFlag(CoreVirtualKeyStates.Down);
        } catch {
            return false; // 非 UI 线程或键盘源不可用时：别因为探测失败把滚轮吞了
        }
    }

    // 只接管左键拖拽：触屏不处理。
    private void OnPressed(object sender, PointerRoutedEventArgs e) {
        // Flags reset before any filtering, so a touch or right-button press also clears a stale
        // _dragged.
        _pressed = false;
        _dragging = false;
        _dragged = false;
        var strip = _strip;
        if (strip == null) return;
        if (e.Pointer.PointerDeviceType == PointerDeviceType.Touch) return;
        var point = e.GetCurrentPoint(strip);
        if (!point.Properties.IsLeftButtonPressed) return;
        _pressed = true;
        _pressX = point.Position.X;
        _pressOffset = strip.HorizontalOffset;
    }

    private void OnMoved(object sender, PointerRoutedEventArgs e) {
        if (!_pressed || _strip is not { } strip) return;
        var point = e.GetCurrentPoint(strip);
        if (!point.Properties.IsLeftButtonPressed) { // 松开事件丢了也能自愈
            _pressed = false;
            _dragging = false;
            return;
        }
        // Pressed at X=100 with offset 50, moving to X=80 gives dx=-20, past the threshold, so the
        // offset becomes 70 and the content follows the pointer.
        var offsetDx = point.Position.X - _pressX;
        if (!_dragging) {
            if (Math.Abs(offsetDx) < DragThreshold) return; // 阈值内仍作点击
            _dragging = true;
            _dragged = true;
        }
        strip.ChangeView(_pressOffset - offsetDx, null, null, disableAnimation: true);
        // Only reached once dragging, so movement within the threshold still reaches inner
        // elements.
        e.Handled = true;
    }

    private void OnReleased(object sender, PointerRoutedEventArgs e) {
        // Release, capture loss and cancel all end the gesture but leave _dragged for ConsumeDrag.
        _pressed = false;
        _dragging = false;
    }

    private static ScrollViewer? FindAncestorScrollViewer(DependencyObject start) {
        // Starts at the host's parent, so a host that is itself the strip is skipped and the next
        // scroller outward is found.
        for (DependencyObject? parent = VisualTreeHelper.GetParent(start); parent != null; parent = VisualTreeHelper.GetParent(parent))
            if (parent is ScrollViewer sv) return sv;
        return null;
    }

    /// <summary>
    /// Depth-first: a child's whole subtree is searched before its later siblings, and the first
    /// match wins.
    /// </summary>
    private static T? FindDescendant<T>(DependencyObject root) where T : DependencyObject {
        var childrenCount = VisualTreeHelper.GetChildrenCount(root);
        for (var index = 0; index < childrenCount; index++) {
            var child = VisualTreeHelper.GetChild(root, index);
            if (child is T found) return found;
            if (FindDescendant<T>(child) is { } nested) return nested;
        }
        return null;
    }
}
