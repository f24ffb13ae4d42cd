/*
 * Form detail contract: Form Data with read-only state flags, a settable FromModal flag, commands
 * for refresh and per-field attachment popups, and the Load, Refresh and Unload lifecycle. Pass
 * and Fail share one signature, a prompt flag and generateTestCertificate defaulting to false.
 * GenerateTestbenchCert takes any number of IForm items through params.
 */
using System;
using System.Threading.Tasks;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.ViewModels.Forms.FormDetails
{
	public interface IFormDetailViewModel
	{
		event Action RefreshRequested;

		Form Data { get; }
		bool FromModal { get; set; }
		bool HasDiagram { get; }
		bool IsEditing { get; }
		bool IsMassAction { get; }
		bool IsNew { get; }
		bool ShowLoadLastFormValues { get; }
		bool ShowSave { get; }

		RelayCommand<FormField> PopupAttachmentCommand { get; set; }
		RelayCommand RefreshCommand { get; }

        Task Fail(bool prompt, bool generateTestCertificate = false);
		void FieldCheck();
        Task GenerateTestbenchCert(params IForm[] forms);
        void Load();
        Task NavigateToAssetCoordinates();
		Task OnLoadLastValues();
        Task Pass(bool prompt, bool generateTestCertificate = false);
		void Refresh();
		void Unload();
		bool ValidateMinMax();
	}
}
