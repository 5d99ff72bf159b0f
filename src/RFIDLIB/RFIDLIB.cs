/*
 * Callback signature for RFIDLIB events, taking two pointer-sized values.
 */
using System;

namespace RFIDLIB
{
    public delegate void RFIDLIB_EVENT_CALLBACK(UIntPtr wparam, UIntPtr lparam);
}
