/*
 * View model of the encryptor panel: the AES modes on offer and the direction.
 */
using System.Security.Cryptography;
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.ViewModels;

public partial class EncryptorPanelViewModel : TwoStepViewModelBase<EncryptorService, EncryptorConfig>
{
    /// <summary>Paddings that decrypt back to the same bytes.</summary>
    public PaddingMode[] PaddingModes { get; } = [PaddingMode.PKCS7, PaddingMode.ANSIX923, PaddingMode.ISO10126];

    public CipherMode[] CipherModes { get; } = [CipherMode.CBC, CipherMode.ECB, CipherMode.CFB];

    [ObservableProperty] public partial bool IsEncrypting { get; set; } = true;

    [ObservableProperty] public partial List<EncryptorFileInfo> ProcessingFiles { get; set; }

    protected override EncryptorService CreateService() => new(Config) { IsEncrypting = IsEncrypting };

    protected override void OnInitialized() => ProcessingFiles = Service.ProcessingFiles;

    protected override void OnReset() => ProcessingFiles = null;
}
