/*
 * Two badge sizes: Small and Large.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

public enum CDBadgeSize
{
    Small,
    Large,
}
