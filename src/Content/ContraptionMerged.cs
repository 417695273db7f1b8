/*
 * Plain data holder component; both lists stay null until assigned.
 */
using AutobuildMath;
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content;

internal sealed class ContraptionMerged : MonoBehaviour
{
    internal List<Box>  Boxes;
    internal List<int>  Owners;
}
