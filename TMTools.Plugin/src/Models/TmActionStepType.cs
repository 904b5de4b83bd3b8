/*
 * Lists three step kinds: killing a process, deleting files and deleting folders.
 */
namespace TMTools.Plugin.Models;

public enum TmActionStepType { KillProcess, DeleteFiles, DeleteFolders }
