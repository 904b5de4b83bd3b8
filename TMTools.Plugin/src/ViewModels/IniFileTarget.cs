/*
 * Defines a two-member enum that chooses between Local and Global as the target.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using TMTools.Plugin.Models;

namespace TMTools.Plugin.ViewModels;

public enum IniFileTarget { Local, Global }
