/*
 * Shared reset contract: Setup captures a start state, ResetObject restores it, and IgnoreReset
 * marks objects to discard instead.
 */
using System;
using UnityEngine;
using Zenject;

public interface IResetable : IDisposable
{
    void ResetObject();
    void Setup();
    bool IgnoreReset { get; set;}
}
