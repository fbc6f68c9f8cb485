/*
 * Ties the first of two action-file features to this feature's lifetime on a web. Activation
 * force-removes the second feature, and the first if present, then adds the first again.
 * Deactivation force-removes the second and makes sure the first is present. It then removes the
 * first normally, and if that throws, it logs the error and removes it with force.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using System.Linq;
using FenmeBex.Activities.HWE2013;

namespace WelteNo.Features.NewActions
{
    /// <summary>
    /// This class handles events raised during feature activation and deactivation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("37865d04-aa4c-4f7a-87d2-c280a6ad6742")]
    public class NewActionsEventReceiver : SPFeatureReceiver
    {
        private readonly Guid actionFilesFeatureId = new Guid("b8d3fc00-49a7-4d9b-8972-eb20f786d18d"); //HWEActionFilesFeature
        private readonly Guid actionFilesFeature2Id = new Guid("b85faec3-021d-4f7e-8396-f32c302176e6"); //HWEActionFilesFeature2

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            var web = properties.Feature.Parent as SPWeb;

            // Downgrade from 2.x to 1.x
            if (web.Features.Any(f => f.DefinitionId == actionFilesFeature2Id))
            {
                web.Features.Remove(actionFilesFeature2Id, true);
                web.Update();
            }
            if (web.Features.Any(f => f.DefinitionId == actionFilesFeatureId))
            {
                // Removing before adding means the first feature is activated anew even if it was
                // already active.
                web.Features.Remove(actionFilesFeatureId, true);
                web.Update();
            }

            web.Features.Add(actionFilesFeatureId);
            web.Update();
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            var web = properties.Feature.Parent as SPWeb;

            // Downgrade from 2.x to 1.x
            if (web.Features.Any(f => f.DefinitionId == actionFilesFeature2Id))
            {
                web.Features.Remove(actionFilesFeature2Id, true);
                web.Update();
            }
            if (!web.Features.Any(f => f.DefinitionId == actionFilesFeatureId))
            {
                // Added with force so that the plain Remove below always has an active feature to
                // deactivate.
                web.Features.Add(actionFilesFeatureId, true);
                web.Update();
            }

            try
            {
                web.Features.Remove(actionFilesFeatureId);
                web.Update();
            }
            catch (Exception ex)
            {
                // A failed Remove may already have left the feature inactive. If so, it is
                // re-added so the forced Remove afterwards has something to remove.
                if (!web.Features.Any(f => f.DefinitionId == actionFilesFeatureId))
                {
                    web.Features.Add(actionFilesFeatureId, true);
                    web.Update();
                }

                FenmeBex.Activities.HWE2013.Globals.LogULS.WriteError(string.Format("HWEActionFilesFeature deactivation error. Message: {0}"
                    + " Try deactivate in force mode.", ex.Message));

                web.Features.Remove(actionFilesFeatureId, true);
                web.Update();
            }
        }
    }
}
