/*
 * Names the three kinds of text segment: code, string and comment.
 */
using Microsoft.VisualStudio.Text;
using ShaderlabVSPro.LanguageServices;
using System;

namespace ShaderlabVSPro.LanguageServices
{
    internal enum CodeSegmentType
    {
        Code,
        String,
        Comment,
    }
}
