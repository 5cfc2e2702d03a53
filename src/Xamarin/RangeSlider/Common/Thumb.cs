/*
 * Names the two thumbs, with Upper as 0 and Lower as 1.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Xamarin.RangeSlider.Common
{
    public enum Thumb
    {
        Upper,
        Lower
    }
}
