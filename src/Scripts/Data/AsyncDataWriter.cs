/*
 * Runs saves of data objects one after another from a queue, drained by a single coroutine. A
 * worker job writes each save to a temporary file; that file is then swapped in, the previous file
 * is kept as a backup, and the caller's callback runs. currentSaveCoroutine is non-null while a
 * drain runs and is cleared in the finally block, so the next SaveAsync starts a new drain.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Data;

namespace Data
{
    public class AsyncDataWriter : AutoloadSingleton<AsyncDataWriter> {

        internal struct SaveInfo {
            public AwsObjectBase obj;
            public string path;
            public string key;
            public Action callback;
        }

        Queue<SaveInfo> saveQueue = new Queue<SaveInfo>();
        IEnumerator currentSaveCoroutine = null;

        public void SaveAsync(AwsObjectBase obj, string path, string key="", Action callback = null) {
            SaveInfo info;
            info.obj = obj;
            info.path = path;
            info.key = key;
            info.callback = callback;
            saveQueue.Enqueue(info);

            // Saves queued during a running drain are picked up by its while loop, so only one
            // coroutine moves these files at a time.
            if (currentSaveCoroutine == null) {
                currentSaveCoroutine = SaveCoroutine();
                StartCoroutine(currentSaveCoroutine);
            }
        }

        public IEnumerator SaveCoroutine() {
            try {
            while (saveQueue.Count > 0) {
                SaveInfo info = saveQueue.Dequeue();

                // セーブを一時ファイルに行う
                string buffPath = info.path + "_buff";
                // For a path a.dat, the temp file is a.dat_buff and the backup is a.dat_back. The
                // old backup is deleted first because File.Move throws if the target exists.
                string backPath = info.path + "_back";
                AwsObjectWriterJob objWriter = new AwsObjectWriterJob(info.obj, buffPath, info.key);
                objWriter.Start();
                yield return StartCoroutine(objWriter.WaitFor());

                // セーブに成功したらデータファイルをバックアップにコピー
                if (File.Exists(backPath)) {
                    File.Delete(backPath);
                }
                if (File.Exists(info.path)) {
                    File.Move(info.path, backPath);
                }
                File.Move(buffPath, info.path);
                
                if (info.callback != null) {
                    info.callback();
                }
            }
            } finally {
                currentSaveCoroutine = null;
            }
        }
    }
}
