/*
 * Creates a WebRequest for a given update URL.
 */
using System;
using System.Net;

namespace Foundation.Update
{
    internal interface IUpdateRequestFactory
    {
        WebRequest Create(Uri url);
    }
}
