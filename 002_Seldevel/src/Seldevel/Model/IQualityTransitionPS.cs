/*
 * Marks a change of quality category: when it starts, how many seconds it lasts, and the category.
 */
using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IQualityTransitionPS
    {
        [Member(1)]
        DateTime StartTime { get; set; }
        [Member(2)]
        float PeriodSeconds { get; set; }
        [Member(3)]
        QualityCategoryPS Category { get; set; }
    }
}
