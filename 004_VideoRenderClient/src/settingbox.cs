/*
 * Declares a delegate type with the standard sender and EventArgs event signature.
 */
using static Torvonix.Player.Render;
using System;

namespace VideoRender.Client
{
    public delegate void EventDisplayChangedDelegate(object sender, EventArgs e);
}
