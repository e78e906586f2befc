using System;

namespace Cache
{
    public delegate void ErrorCallback(Exception exception);
}
