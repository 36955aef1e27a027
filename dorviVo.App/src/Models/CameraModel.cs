/*
 * Lists the system's DirectShow video input devices, keeps the chosen one in application settings,
 * and streams its frames through OpenCV. StartStream and StopStream only queue commands. One
 * background control thread handles them in order: it opens the VideoCapture and starts a grab
 * thread that raises NewStreamFrame for each frame. Initialize must run before the stream methods,
 * because it creates the queue and the control thread. ShutDownAsync completes the queue, so the
 * control thread handles the commands left and then stops the stream. Both events are raised on
 * these background threads.
 */
using DirectShowLib;
using OpenCvSharp;
using dorviVo.App.Utils;
using dorviVo.Base;
using dorviVo.Base.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace dorviVo.App.Models
{
    public class CameraModel : BaseModel, IQueueStatusProvider
    {
        /// <summary>
        /// A stored "None" means no camera was chosen; an empty setting instead selects the first
        /// device found.
        /// </summary>
        private static string NO_CAM_SETTING = "None";
        private enum StreamControlCommandEnum { Start, Stop }
        private DirectShowCamera mSelectedCamera;
        private VideoCapture mStreamCamera;
        public DirectShowCamera SelectedCamera
        {
            get { return mSelectedCamera; }
            set
            {
                // Settings are written and saved only on a real change, and a null camera is
                // stored as NO_CAM_SETTING.
                if (mSelectedCamera == value)
                    return;
                mSelectedCamera = value;
                Properties.Settings.Default.Camera = value?.Name ?? NO_CAM_SETTING;
                Properties.Settings.Default.Save();
            }
        }

        public event Action<Mat> NewStreamFrame;
        public event Action StreamStateChanged;
        public bool IsStreamActive { get; private set; } = false;
        public double StreamWidth { get; private set; }
        public double StreamHeight { get; private set; }

        public void ReloadCameras()
        {
            var cams = new List<DirectShowCamera>();
            DsDevice[] systemCamereas = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            for (int i = 0; i < systemCamereas.Length; i++)
            {
                // The ID is the device's index in this enumeration, which the Start command later
                // passes to VideoCapture.
                DirectShowCamera camera = new DirectShowCamera(systemCamereas[i].Name, i);
                cams.Add(camera);
            }
            if (String.IsNullOrEmpty(Properties.Settings.Default.Camera))
            {
                if (cams.Count > 0)
                {
                    SelectedCamera = cams.First();
                }
                else
                {
                    SelectedCamera = null;
                }
            }
            else if (string.Equals(Properties.Settings.Default.Camera, NO_CAM_SETTING, StringComparison.Ordinal))
            {
                SelectedCamera = null;
            }
            else if (cams.Count > 0)
            {
                // A saved name that matches no device falls back to the first camera; for
                // duplicate names the first match wins.
                SelectedCamera = (from c in cams where c.Name == Properties.Settings.Default.Camera select c).FirstOrDefault() ?? cams.First();
            }
            else
            {
                SelectedCamera = null;
            }
            Cameras = cams.ToArray();
        }


        private BlockingCollection<(StreamControlCommandEnum command, DirectShowCamera camera)> mStreamCommandQueue;
        private Thread mStreamControlThread;
        private Thread mStreamGrabThread;
        /// <summary>
        /// Volatile because the control thread writes it while the grab thread polls it.
        /// </summary>
        private volatile bool mIsGrabStopRequested;
        private void InitStreamControl()
        {
            mStreamCommandQueue = new BlockingCollection<(StreamControlCommandEnum command, DirectShowCamera camera)>();
            mStreamControlThread = new Thread(new ThreadStart(StreamCrontrolThreadMethod))
            {
                Name = "StreamControlThread",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
            };
            mStreamControlThread.Start();
        }

        private void StreamCrontrolThreadMethod()
        {
            // Joins the grab thread before releasing the capture, so Release never runs during a
            // Grab; then a null frame tells subscribers no image is left.
            void Stop()
            {
                mIsGrabStopRequested = true;
                mStreamGrabThread?.Join();
                if (mStreamCamera != null && mStreamCamera.IsOpened())
                    mStreamCamera.Release();
                NewStreamFrame?.Invoke(null);
                IsStreamActive = false;
                StreamStateChanged?.Invoke();
            }

            // Blocks until a command arrives and ends only after CompleteAdding once the queue is
            // empty, after which the stream is stopped.
            foreach (var c in mStreamCommandQueue.GetConsumingEnumerable())
            {
                switch (c.command)
                {
                    case StreamControlCommandEnum.Start:
                        {
                            mStreamCamera = new VideoCapture(c.camera.ID);
                            // StreamStateChanged is raised even if opening failed, so listeners
                            // read IsStreamActive to tell the two apart.
                            IsStreamActive = mStreamCamera.IsOpened();
                            StreamWidth = mStreamCamera.Get(VideoCaptureProperties.FrameWidth);
                            StreamHeight = mStreamCamera.Get(VideoCaptureProperties.FrameHeight);
                            StreamStateChanged?.Invoke();
                            if (IsStreamActive)
                            {
                                mIsGrabStopRequested = false;
                                mStreamGrabThread = new Thread(new ThreadStart(StreamGrabThreadMethod))
                                {
                                    Name = "StreamGrabThread",
                                    IsBackground = true,
                                    Priority = ThreadPriority.AboveNormal,
                                };
                                mStreamGrabThread.Start();
                            }
                        }
                        break;
                    case StreamControlCommandEnum.Stop:
                    // Any other command value is handled as Stop.
                    default:
                        Stop();
                        break;
                }
            }
            Stop();
        }

        void StreamGrabThreadMethod()
        {
            // The counter is reset after each good frame, so only 100 failures in a row end the
            // grab thread.
            int MAX_FRAMEREAD_EXCEPTIONS = 100;
            int frameReadExceptions = 0;
            Mat oldMat = null;

            try
            {
                while (!mIsGrabStopRequested)
                {
                    try
                    {
                        if (mStreamCamera.Grab())
                        {
                            Mat mat = mStreamCamera.RetrieveMat();

                            oldMat = mat;
                            NewStreamFrame?.Invoke(mat);
                            frameReadExceptions = 0;
                        }
                    }
                    catch (OpenCVException Exception)
                    {
                        frameReadExceptions++;
                        ILogger logger = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ILogger>();
                        string message = frameReadExceptions.ToString() + "-->" + Exception.ToString();
                        logger?.Log(message, LogTag.CameraModel, Base.LogLevel.Error);
                        GC.Collect();
                        // Re-sends the last good frame (null if none yet), so subscribers keep an
                        // image during short failures.
                        NewStreamFrame?.Invoke(oldMat);
                        // The rethrow reaches the outer catch, which reports it and ends the grab
                        // thread; the capture stays open until a Stop command.
                        if (frameReadExceptions >= MAX_FRAMEREAD_EXCEPTIONS) throw;
                    }
                }
            }
            catch (OpenCVException Exception)
            {
                GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ExceptionObservable>().Notify(Exception);
            }
        }

        private void ShutdownStreamControl()
        {
            mStreamCommandQueue.CompleteAdding();
        }

        public void StartStream(DirectShowCamera camera)
        {
            // BlockingCollection.Add throws once the queue is completed, so this fails after
            // shutdown.
            mStreamCommandQueue.Add((StreamControlCommandEnum.Start, camera));
        }

        public void StopStream()
        {
            mStreamCommandQueue.Add((StreamControlCommandEnum.Stop, null));
        }


        public DirectShowCamera[] Cameras { get; private set; } = new DirectShowCamera[0];

        public override void Initialize()
        {
            ReloadCameras();
            InitStreamControl();
        }

        public override async Task ShutDownAsync()
        {
            // Only marks the queue complete; it does not wait for the control thread to finish.
            await Task.Run(() => ShutdownStreamControl()).ConfigureAwait(false);
        }

        IEnumerable<KeyValuePair<string, int?>> IQueueStatusProvider.GetQueueLengths()
        {
            // Reports null when Initialize has not yet created the queue.
            yield return new KeyValuePair<string, int?>(nameof(CameraModel) + "." + nameof(mStreamCommandQueue), mStreamCommandQueue?.Count);
        }
    }
}
