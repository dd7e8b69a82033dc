/*
 * Implements edge-drag resizing of MainForm as a message filter that sees mouse messages before
 * they are dispatched. MouseDown picks a resize cursor from 5-pixel bands along the form's edges.
 * It also stores three things in MainForm: that cursor in lastCursor, whether resizing started in
 * bResize, and the cursor's offset from the bottom-right corner in SizeOffset. MouseMove then
 * either updates the hover cursor or, while bResize is set, resizes the form from that offset.
 * MouseUp, and MouseHover on a default cursor, clear the state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GardeVik
{
    public class MouseFilter : IMessageFilter
    {
        /// <summary>
        /// Client-area and non-client-area variants are routed to the same handler below.
        /// </summary>
        private const int WM_NCMOUSEMOVE = 0xA0;
        private const int WM_MOUSEMOVE = 0x200;
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_NCLBUTTONUP = 0xA2;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_NCMOUSEHOVER = 0x2A0;
        private const int WM_MOUSEHOVER = 0x2A1;
        private const int WM_NCMOUSELEAVE = 0x2A2;
        private const int WM_MOUSELEAVE = 0x2A3;

        private MainForm AHMainForm;

        public MouseFilter(MainForm AHMainForm)
        {
            this.AHMainForm = AHMainForm;
        }
        //-----------------------------------------------------------------------
        public bool PreFilterMessage(ref Message m)
        {
            // Only messages addressed to the form's own window are handled; messages for child
            // controls carry their own handles and pass through untouched.
            if (m.HWnd == AHMainForm.Handle)
            {
                switch (m.Msg)
                {
                    case WM_NCMOUSEMOVE:
                    case WM_MOUSEMOVE:
                        MouseMove();
                        break;
                    case WM_NCMOUSEHOVER:
                    case WM_MOUSEHOVER:
                        MouseHover();
                        break;
                    case WM_NCLBUTTONDOWN:
                    case WM_LBUTTONDOWN:
                        MouseDown();
                        break;
                    case WM_NCLBUTTONUP:
                    case WM_LBUTTONUP:
                        MouseUp();
                        break;
                }
            }
            // Always false, so every message is still dispatched normally after being observed
            // here.
            return false;
        }
        //-----------------------------------------------------------------------
        private void MouseMove()
        {
            // Cursor.Position and Location are both screen coordinates; for a form at X=100 with
            // Width=400 the right band is X>495.
            bool rightBottomCorner = Cursor.Position.X > AHMainForm.Location.X + AHMainForm.Width - 5;
            bool bottomCorner = Cursor.Position.Y > AHMainForm.Location.Y + AHMainForm.Height - 5;
            bool leftRightCorner = Cursor.Position.X < AHMainForm.Location.X + 5;
            bool upRightCorner = Cursor.Position.Y < AHMainForm.Location.Y + 5;
            Point sizeOffset = AHMainForm.SizeOffset;

            // The later assignments override the earlier ones. In the top-right corner SizeWE is
            // replaced by Default. In the bottom-left corner Default is replaced by SizeNS.
            if (!AHMainForm.bResize)
            {
                if (rightBottomCorner)
                {
                    if (bottomCorner)
                        AHMainForm.Cursor = Cursors.SizeNWSE;
                    else
                        AHMainForm.Cursor = Cursors.SizeWE;
                }
                if (leftRightCorner)
                    AHMainForm.Cursor = Cursors.Default;

                if (bottomCorner && !rightBottomCorner)
                    AHMainForm.Cursor = Cursors.SizeNS;

                if (upRightCorner)
                    AHMainForm.Cursor = Cursors.Default;

            }
            else
            {
                // The branch is chosen by the cursor captured at mouse-down; a Default cursor
                // matches none of the cases, so no resizing happens.
                AHMainForm.Cursor = AHMainForm.lastCursor;

                // Keeps the cursor at the same distance from the bottom-right corner as at
                // mouse-down. With Location.X=100, an offset of 2 and the cursor at 600, the width
                // becomes 502, so the right edge sits at 602.
                if (Cursor.Current.Equals(Cursors.SizeNWSE))
                    AHMainForm.Size = new Size(Cursor.Position.X + sizeOffset.X - AHMainForm.Location.X, Cursor.Position.Y + sizeOffset.Y - AHMainForm.Location.Y);

                else if (Cursor.Current.Equals(Cursors.SizeWE))
                    AHMainForm.Width = Cursor.Position.X + sizeOffset.X - AHMainForm.Location.X;

                else if (Cursor.Current.Equals(Cursors.SizeNS))
                    AHMainForm.Height = Cursor.Position.Y + sizeOffset.Y - AHMainForm.Location.Y;
            }
        }
        //-----------------------------------------------------------------------
        private void MouseDown()
        {
            bool rightBottomCorner = Cursor.Position.X > AHMainForm.Location.X + AHMainForm.Width - 5;
            bool bottomCorner = Cursor.Position.Y > AHMainForm.Location.Y + AHMainForm.Height - 5;
            bool leftRightCorner = Cursor.Position.X < AHMainForm.Location.X + 5;
            bool upRightCorner = Cursor.Position.Y < AHMainForm.Location.Y + 5;

            if (rightBottomCorner)
            {
                if (bottomCorner)
                    AHMainForm.Cursor = Cursors.SizeNWSE;
                else
                    AHMainForm.Cursor = Cursors.SizeWE;
            }
            if (leftRightCorner)
                AHMainForm.Cursor = Cursors.Default;

            if (bottomCorner && !rightBottomCorner)
                AHMainForm.Cursor = Cursors.SizeNS;

            if (upRightCorner)
                AHMainForm.Cursor = Cursors.Default;

            AHMainForm.lastCursor = AHMainForm.Cursor;
            // This amounts to "cursor in any band". Left and top bands also set bResize even
            // though their cursor is Default. Resizing then does nothing until MouseUp or
            // MouseHover clears the flag.
            AHMainForm.bResize = (rightBottomCorner || leftRightCorner || upRightCorner || bottomCorner) ? true : bottomCorner;

            // Right and Bottom are the form's edges in screen coordinates. Grabbing 3 pixels
            // inside the right edge gives an X offset of 3.
            AHMainForm.SizeOffset = new Point(AHMainForm.Right - Cursor.Position.X, AHMainForm.Bottom - Cursor.Position.Y);
        }
        //-----------------------------------------------------------------------
        private void MouseUp()
        {
            // Resetting lastCursor keeps a stale resize cursor from being reused if bResize is set
            // again without a new mouse-down.
            AHMainForm.bResize = false;
            AHMainForm.lastCursor = Cursors.Default;
        }
        //-----------------------------------------------------------------------
        private void MouseHover()
        {
            // Clears a resize flag left from a mouse-down in the left or top band, where the
            // cursor stays Default.
            if (AHMainForm.Cursor.Equals(Cursors.Default))
                AHMainForm.bResize = false;
        }
        //-----------------------------------------------------------------------
    }
}
