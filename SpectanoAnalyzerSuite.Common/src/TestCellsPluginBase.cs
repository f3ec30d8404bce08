/*
 * Serves as the base for plugins that need the test cells manager. InitializeAsync records the
 * application and subscribes to its GlobalDataManagerReady event at the test-cells priority; when
 * that event fires, the manager is fetched from the global data manager. TestCellsManager
 * therefore stays null between InitializeAsync and the event.
 */
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.PluginManagement.Helper;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using System;
using System.Threading.Tasks;

namespace SpectanoAnalyzerSuite.Common {

  public class TestCellsPluginBase {

    private GlobalEventHandler globalDataManagerReadyHandler;

    public ISpectanoApp SpectanoApp { get; private set; }

    public Task<bool> InitializeAsync(ISpectanoApp app) {
      this.SpectanoApp = app;

      this.globalDataManagerReadyHandler = new GlobalEventHandler(this, s => {
        GlobalDataManager_Ready();
      }, EventPriorities.TestCellsInitialize);

      app.GlobalDataManagerReady.Subscribe(this.globalDataManagerReadyHandler);

      return Task.FromResult(true);
    }

    /// <summary>
    /// Installation is treated as an update from no base version, and UpdateAsync reports success
    /// without doing any work.
    /// </summary>
    public Task<bool> InstallAsync() {
      return UpdateAsync(null);
    }

    public Task<bool> UninstallAsync() {
      throw new NotSupportedException();
    }

    public Task<bool> UpdateAsync(PluginVersion baseVersion) {
      return Task.FromResult(true);
    }

    protected TestCellsManager TestCellsManager { get; private set; }

    /// <summary>
    /// Virtual so derived plugins can add their own setup; an override must call the base, or
    /// TestCellsManager is never populated.
    /// </summary>
    protected virtual void GlobalDataManager_Ready() {
      InitializeTestCellsManager();
    }

    private void InitializeTestCellsManager() {
      TestCellsManager = this.SpectanoApp.GlobalDataManager.Get<TestCellsManager>(true);
    }
  }
}
