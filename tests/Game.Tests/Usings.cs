// The namespaces most test files use.
global using System;
global using System.IO;
global using System.Linq;
global using GLib;
global using Solrelix;
global using UnityEngine;
global using UnityEngine.SceneManagement;
global using UnityEngine.UI;
global using Xunit;
global using static MainSceneTests;
